// Stand-in for Android's application model (Mono.Android): contexts, intents, activities and their lifecycle,
// dialogs and toasts, driven by the host program that plays Android's part.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
    }

    public class Context : Java.Lang.Object
    {
        public const string UsbService = "usb";
        public const string LocationService = "location";
        public const string BluetoothService = "bluetooth";

        /// <summary>Set by the host: starts an activity as Android would.</summary>
        public static Action<Context, Intent> ActivityStarter { get; set; }

        /// <summary>Set by the host: the system services it offers (USB, location, …).</summary>
        public static Func<string, object> SystemServices { get; set; } = _ => null;

        private readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> _receivers = new List<(BroadcastReceiver, IntentFilter)>();

        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => "de.melvemex.mobil";
        public virtual PackageManager PackageManager { get; } = new PackageManager();
        public virtual Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
        public virtual Android.Content.Res.Resources.Theme Theme { get; } = new Android.Content.Res.Resources.Theme();
        public const string InputMethodService = "input_method";

        public virtual void StartActivity(Intent intent) => ActivityStarter?.Invoke(this, intent);

        public void StartActivity(Type activityType) => StartActivity(new Intent(this, activityType));

        public virtual object GetSystemService(string name) => SystemServices(name);

        /// <summary>
        /// Unlike Android, which returns the current sticky broadcast matching the filter, this
        /// stub always returns null.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_receivers)
            {
                _receivers.Add((receiver, filter));
            }
            return null;
        }

        /// <summary>
        /// Unlike Android, which throws IllegalArgumentException for a receiver that was never
        /// registered, this stub quietly does nothing.
        /// </summary>
        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_receivers)
            {
                _receivers.RemoveAll(r => r.Receiver == receiver);
            }
        }

        /// <summary>Delivers a broadcast to the receivers registered for its action.</summary>
        public void SendBroadcast(Intent intent)
        {
            List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers;
            lock (_receivers)
            {
                receivers = new List<(BroadcastReceiver, IntentFilter)>(_receivers);
            }
            foreach (var (receiver, filter) in receivers)
            {
                if (filter.Actions.Contains(intent.Action))
                {
                    receiver.OnReceive(this, intent);
                }
            }
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent() { }
        public Intent(string action) => Action = action;
        public Intent(Context packageContext, Type type) => Component = type;

        public string Action { get; set; }
        public Type Component { get; }
        public string DataString { get; set; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, object value)
        {
            _extras[name] = value;
            return this;
        }

        public Java.Lang.Object GetParcelableExtra(string name) => _extras.TryGetValue(name, out var value) ? value as Java.Lang.Object : null;

        /// <summary>
        /// Unlike Android, which returns the default when the extra is not a boolean, this stub
        /// throws InvalidCastException.
        /// </summary>
        public bool GetBooleanExtra(string name, bool defaultValue) => _extras.TryGetValue(name, out var value) ? (bool)value : defaultValue;
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) => Actions.Add(action);
        public List<string> Actions { get; } = new List<string>();
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface IDialogInterface
    {
        void Dismiss();
    }

    public interface IDialogInterfaceOnCancelListener
    {
        void OnCancel(IDialogInterface dialog);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;
        public int Which { get; }
    }
}

namespace Android.Content.Res
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 2340;
        public float Density { get; set; } = 2.75f;
    }

    public class Resources
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        /// <summary>The theme's attributes: the light theme's foreground is black.</summary>
        public class Theme : Java.Lang.Object
        {
            /// <summary>
            /// Unlike Android, the stub ignores resid and resolveRefs and always reports opaque
            /// black with true.
            /// </summary>
            public bool ResolveAttribute(int resid, Android.Util.TypedValue outValue, bool resolveRefs)
            {
                outValue.Data = unchecked((int)0xFF000000);
                return true;
            }
        }
    }
}

namespace Android.Content
{
    public enum DialogButtonType
    {
        Negative = -2,
        Neutral = -3,
        Positive = -1,
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
    }

    public class PackageManager
    {
        /// <summary>The app's version, as its manifest names it.</summary>
        public static string VersionName { get; set; } = "1.2.0";

        /// <summary>
        /// Unlike Android, which throws NameNotFoundException for an unknown package, this stub
        /// ignores the package name and flags. It always answers with the static VersionName.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { VersionName = VersionName };
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static string[] SupportedAbis { get; } = { "x86_64" };
        public static string Brand => "MelveMex";
        public static string Manufacturer => "MelveMex";
        public static string Model => "Android-Emulator";
        public static string Host => Environment.MachineName;
        public static string Device => "emulator";
        public static string Product => "melvemex";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public static class SystemClock
    {
        private static readonly System.Diagnostics.Stopwatch SinceBoot = System.Diagnostics.Stopwatch.StartNew();

        /// <summary>Set by the host to let device time pass (e.g. asleep).</summary>
        public static TimeSpan Offset { get; set; }

        /// <summary>
        /// Unlike Android, which counts from device boot, this stub counts from the first use of
        /// this class, plus the host's Offset.
        /// </summary>
        public static long ElapsedRealtime() => (long)(SinceBoot.Elapsed + Offset).TotalMilliseconds;
    }

    public class Looper
    {
        public static Looper MainLooper { get; } = new Looper();

        /// <summary>Set by the host: runs an action on the main (UI) thread.</summary>
        public static Action<Action> MainThreadInvoker { get; set; } = action => action();
    }

    public class Handler
    {
        public Handler(Looper looper) { }

        /// <summary>
        /// Unlike Android, which queues the action on the looper's thread, this stub runs it
        /// through MainThreadInvoker. By default that runs it at once on the caller's thread.
        /// </summary>
        public bool Post(Action action)
        {
            Looper.MainThreadInvoker(action);
            return true;
        }
    }
}

namespace Android.App
{
    public class Application : Context
    {
        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }

        private readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() { }

        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }

        public static Context Context { get; set; }

        public IReadOnlyList<IActivityLifecycleCallbacks> LifecycleCallbacks => _callbacks;

        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Add(callback);
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Remove(callback);
    }

    public class ActionBar
    {
        public void SetIcon(int resId) { }
    }

    public class Activity : Context
    {
        public string Title { get; set; }

        /// <summary>Set by the host: asks the user for a permission and answers with the result.</summary>
        public static Func<string, Permission> PermissionPrompt { get; set; } = _ => Permission.Granted;

        private readonly HashSet<string> _granted = new HashSet<string>();

        public bool IsFinishing { get; private set; }
        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public ActionBar ActionBar { get; } = new ActionBar();
        public Application Application => Android.App.Application.Context as Application;
        /// <summary>
        /// Unlike Android, this stub always returns null, even when a view has focus.
        /// </summary>
        public View CurrentFocus => null;

        /// <summary>Runs an Android lifecycle step: called by the host.</summary>
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }

        public virtual void SetContentView(int layoutResId) { }

        /// <summary>
        /// Unlike Android, this stub only sets IsFinishing: no pause or destroy callbacks follow.
        /// </summary>
        public virtual void Finish() => IsFinishing = true;

        /// <summary>Set by the host: sends the app's task to the background.</summary>
        public static Action<Activity> TaskMovedToBack { get; set; } = _ => { };

        public bool MoveTaskToBack(bool nonRoot)
        {
            TaskMovedToBack(this);
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        /// <summary>The back key: by default the activity goes to the background.</summary>
        public virtual void OnBackPressed() => MoveTaskToBack(true);

        /// <summary>
        /// Unlike Android's app-wide, persisted grants, a permission counts here only after this
        /// activity instance has had it granted through RequestPermissions.
        /// </summary>
        public Permission CheckSelfPermission(string permission) => _granted.Contains(permission) ? Permission.Granted : Permission.Denied;

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = new Permission[permissions.Length];
            for (var i = 0; i < permissions.Length; i++)
            {
                results[i] = PermissionPrompt(permissions[i]);
                if (results[i] == Permission.Granted)
                {
                    _granted.Add(permissions[i]);
                }
            }
            // Unlike Android, which calls this back on the main thread, this stub calls it on a
            // thread-pool thread.
            Task.Run(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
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
        public bool Exported { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 0x02000000,
        UpdateCurrent = 0x08000000,
    }

    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Context context, Intent intent)
        {
            Context = context;
            Intent = intent;
        }

        public Context Context { get; }
        public Intent Intent { get; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);
    }

    /// <summary>A dialog with up to three buttons; the host shows it and answers with the tapped button.</summary>
    /// <summary>The date dialog of a native date field (the host picks dates in the Forms view instead).</summary>
    public class DatePickerDialog : Java.Lang.Object, IDialogInterface
    {
        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth)
        {
            DatePicker = new Android.Widget.DatePicker(context);
        }

        public Android.Widget.DatePicker DatePicker { get; }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) { }
        /// <summary>
        /// Unlike Android, this stub shows nothing and never calls the listener.
        /// </summary>
        public void Show() { }
        public void Dismiss() { }

        public interface IOnDateSetListener
        {
            void OnDateSet(Android.Widget.DatePicker view, int year, int month, int dayOfMonth);
        }
    }

    public class AlertDialog : Java.Lang.Object, IDialogInterface
    {
        /// <summary>Set by the host: shows the dialog and returns the tapped button's text, or null when cancelled.</summary>
        public static Func<AlertDialog, Task<string>> Presenter { get; set; } = d => Task.FromResult<string>(null);

        private IDialogInterfaceOnCancelListener _cancelListener;

        public event EventHandler CancelEvent;

        public string Title { get; private set; }
        public string Message { get; private set; }
        public View View { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public List<(string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons { get; } = new List<(string, EventHandler<DialogClickEventArgs>)>();

        public void SetCancelable(bool cancelable) => Cancelable = cancelable;
        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => _cancelListener = listener;
        /// <summary>
        /// Unlike Android, this stub does nothing and does not close a pending Show.
        /// </summary>
        public void Dismiss() { }

        /// <summary>
        /// Unlike Android, which passes the button's DialogButtonType value (-1, -2, -3) as which,
        /// this stub passes the button's index in Buttons. Any answer matching no button text takes
        /// the cancel path, whatever Cancelable says.
        /// </summary>
        public async void Show()
        {
            var chosen = await Presenter(this);
            var button = Buttons.Find(b => b.Text == chosen);
            if (button.Handler != null)
            {
                button.Handler(this, new DialogClickEventArgs(Buttons.IndexOf(button)));
            }
            else
            {
                _cancelListener?.OnCancel(this);
                CancelEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public class Builder
        {
            private readonly AlertDialog _dialog = new AlertDialog();

            public Builder(Context context) { }
            public Builder(Context context, int themeResId) { }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.Message = message;
                return this;
            }

            public Builder SetView(View view)
            {
                _dialog.View = view;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(text, handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(text, handler);

            public AlertDialog Create() => _dialog;

            private Builder AddButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Buttons.Add((text, handler));
                return this;
            }
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }

    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }

        public static class Attribute
        {
            public const int ColorForeground = 16842800;
        }

        public static class Color
        {
            public const int Transparent = 17170445;
        }
    }
}
