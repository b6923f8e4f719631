// Stand-in for Android's application model (Mono.Android): contexts, activities and their lifecycle,
// driven by the host program that plays Android's part.
using System;
using Android.Content;
using Android.OS;

namespace Android.Content
{
    public class Context
    {
        public virtual Context ApplicationContext => Android.App.Application.Context;

        /// <summary>Set by the host: starts an activity as Android would.</summary>
        public static Action<Context, Intent> ActivityStarter { get; set; }

        public virtual void StartActivity(Intent intent) => ActivityStarter?.Invoke(this, intent);

        public void StartActivity(Type activityType) => StartActivity(new Intent(this, activityType));
    }

    public class Intent
    {
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Type Component { get; }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.App
{
    public class Application : Context
    {
        public static Context Context { get; set; }

        public virtual void OnCreate() { }

        public virtual void OnTerminate() { }
    }

    public class Activity : Context
    {
        public bool IsFinishing { get; private set; }

        public Intent Intent { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual void SetContentView(int layoutResId) { }

        public virtual void Finish() => IsFinishing = true;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool NoHistory { get; set; }
    }
}
