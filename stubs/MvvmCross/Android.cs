// Stand-in for MvvmCross' Android setup: finds the app's Setup, runs it once, and the splash-screen activity that waits for it.
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Presenters
{
    public interface IMvxAndroidViewPresenter : IMvxViewPresenter
    {
    }
}

namespace MvvmCross.Platforms.Android.Core
{
    public abstract class MvxAndroidSetup
    {
        protected abstract IMvxApplication CreateApp();

        protected virtual void InitializeFirstChance()
        {
            Mvx.IoCProvider.RegisterSingleton<IMvxLogProvider>(new MvxConsoleLogProvider());
        }

        protected virtual void InitializeLastChance() { }

        protected abstract IMvxAndroidViewPresenter CreateViewPresenter();

        public void Initialize()
        {
            InitializeFirstChance();
            Mvx.IoCProvider.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService());
            var app = CreateApp();
            Mvx.IoCProvider.RegisterSingleton(app);
            app.Initialize();
            var presenter = CreateViewPresenter();
            if (!Mvx.IoCProvider.CanResolve<IMvxViewPresenter>())
            {
                Mvx.IoCProvider.RegisterSingleton<IMvxViewPresenter>(presenter);
            }
            InitializeLastChance();
        }
    }

    public class MvxAndroidSetupSingleton
    {
        private static MvxAndroidSetupSingleton _instance;
        private readonly MvxAndroidSetup _setup;
        private bool _initialized;

        private MvxAndroidSetupSingleton(MvxAndroidSetup setup)
        {
            _setup = setup;
        }

        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext)
        {
            if (_instance == null)
            {
                var setupType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                    .First(t => !t.IsAbstract && typeof(MvxAndroidSetup).IsAssignableFrom(t));
                _instance = new MvxAndroidSetupSingleton((MvxAndroidSetup)Activator.CreateInstance(setupType));
            }
            return _instance;
        }

        public void EnsureInitialized()
        {
            if (!_initialized)
            {
                _initialized = true;
                _setup.Initialize();
            }
        }
    }
}

namespace MvvmCross.Platforms.Android.Views
{
    public abstract class MvxSplashScreenActivity : Activity
    {
        private readonly int _resourceId;

        protected MvxSplashScreenActivity(int resourceId)
        {
            _resourceId = resourceId;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(_resourceId);
            // Setup runs here on the UI thread, and InitializationComplete is waited on by
            // blocking. MvvmCross instead runs the setup in the background and calls
            // InitializationComplete once the setup has finished.
            Core.MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            InitializationComplete().GetAwaiter().GetResult();
        }

        public virtual Task InitializationComplete() => Task.CompletedTask;
    }
}
