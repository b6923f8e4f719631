/*
 * Records the app's most recent activity in CrossCurrentActivity by registering itself for
 * activity lifecycle callbacks. ChromeCustomTabsBrowser's parameterless constructor later reads
 * this value.
 */
using System;
using Android.App;
using Android.Runtime;
using Plugin.CurrentActivity;

namespace CalmeTor.Droid
{
    [Application(
        Debuggable = false, //ACHTUNG
        Label = "MelveMex",
        Icon = "@drawable/Icon"
    )]
    public class MainApplication : global::Android.App.Application, global::Android.App.Application.IActivityLifecycleCallbacks
    {

        public MainApplication(IntPtr handle, JniHandleOwnership transfer)
           : base(handle, transfer)
        {
        }


        public override void OnCreate()
        {
            base.OnCreate();
            // Registering in OnCreate means the callbacks fire for activities started after the
            // application is created, including MainActivity.
            RegisterActivityLifecycleCallbacks(this);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState)
        {
            // Created, started and resumed each overwrite the current activity, so the latest one
            // to reach any of these states wins. The other callbacks leave the value as it is.
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {

        }

        public void OnActivityPaused(Activity activity)
        {

        }

        public void OnActivityResumed(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState)
        {

        }

        public void OnActivityStarted(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {

        }
    }
}
