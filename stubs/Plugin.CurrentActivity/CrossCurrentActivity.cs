// Stand-in for Plugin.CurrentActivity: holds the activity in the foreground, as the app's lifecycle callbacks set it.
using Android.App;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        private sealed class CurrentActivity : ICurrentActivity
        {
            public Activity Activity { get; set; }
        }

        public static ICurrentActivity Current { get; } = new CurrentActivity();
    }
}
