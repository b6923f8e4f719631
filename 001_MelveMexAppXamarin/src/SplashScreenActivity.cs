/*
 * Launcher activity that shows the splash layout while MvvmCross starts. It initialises
 * Xamarin.Forms once and, for each view with a StyleId, copies it to the native content
 * description. It starts MainActivity when setup completes. NoHistory keeps it off the back stack.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using CalmeTor.Droid;
using MvvmCross.Platforms.Android.Views;
using Xamarin.Forms;

namespace CalmeTor.Droid
{
    [Activity(
        Name = "de.melvemex.mobil.SplashScreenActivity",
        Label = "MelveMex",
        MainLauncher = true,
        Icon = "@drawable/icon",
        Theme = "@style/SplashTheme",
        NoHistory = true)]
    public class SplashScreenActivity : MvxSplashScreenActivity
    {
        private bool _isInitializationComplete;

        public SplashScreenActivity() : base(Resource.Layout.SplashScreen)
        {
        }

        public override Task InitializationComplete()
        {
            // Guards against starting MainActivity twice when completion is reported more than
            // once.
            if (_isInitializationComplete)
            {
                return Task.CompletedTask;
            }

            _isInitializationComplete = true;
            StartActivity(typeof(MainActivity));

            return Task.CompletedTask;
        }

        protected override void OnCreate(Bundle bundle)
        {
            // Forms is initialised only once per process, and the experimental theme flag must be
            // set before Init.
            if (!Xamarin.Forms.Forms.IsInitialized)
            {
                Xamarin.Forms.Forms.SetFlags("AppTheme_Experimental");
                Xamarin.Forms.Forms.Init(this, bundle);
            }

            // Each created view with a non-blank StyleId exposes it as its native content
            // description.
            Xamarin.Forms.Forms.ViewInitialized += (_, args) =>
            {
                if (!string.IsNullOrWhiteSpace(args.View.StyleId))
                {
                    args.NativeView.ContentDescription = args.View.StyleId;
                }
            };
            // Forms is ready before the base splash logic starts setup.
            base.OnCreate(bundle);
        }
    }
}
