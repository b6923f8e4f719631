// Stand-in for Xamarin.Forms.Platform.Android: initialisation and the activity that hosts the Forms application.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms
{
    public class ViewInitializedEventArgs : EventArgs
    {
        public VisualElement View { get; set; }
        public Android.Views.View NativeView { get; set; }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }
        public static string[] Flags { get; private set; } = new string[0];
        public static Context Context { get; private set; }

        public static event EventHandler<ViewInitializedEventArgs> ViewInitialized;

        public static void SetFlags(params string[] flags) => Flags = flags;

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : Activity
    {
        public global::Xamarin.Forms.Application CurrentApplication { get; private set; }

        public override void OnBackPressed()
        {
            if (CurrentApplication?.MainPage?.SendBackButtonPressed() != true)
            {
                MoveTaskToBack(true);
            }
        }

        protected void LoadApplication(global::Xamarin.Forms.Application application)
        {
            CurrentApplication = application;
            global::Xamarin.Forms.Application.Current = application;
        }
    }
}
