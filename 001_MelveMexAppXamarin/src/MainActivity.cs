/*
 * Starts the Android app. It sets up Sentry error reporting, initializes MvvmCross, Xamarin.Forms
 * and the ZXing barcode scanner, and then loads the Forms application and starts MvvmCross
 * navigation. It also installs a server certificate check that accepts chain errors only for
 * whitelisted certificate hashes. Runtime permission requests are turned into awaitable tasks: a
 * request code is recorded in a dictionary when the request is made and resolved when Android
 * reports the result. Crashes are also written to a JSON file in the personal folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using CalmeTor.Droid.Presenters;
using CalmeTor.Forms;
using CalmeTor.Forms.Presenters;
using Java.Lang.Reflect;
using MvvmCross;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using AndroidX.Browser.CustomTabs;
using IdentityModel.OidcClient;

using Sentry;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Android;
using Sentry.Extensibility;

namespace CalmeTor.Droid
{
    /// <summary>
    /// ConfigurationChanges covers orientation and screen size, so rotating the device does not
    /// recreate the activity and the setup in OnCreate is not repeated.
    /// </summary>
    [Activity(
        Name = "de.melvemex.mobil.MainActivity",
        Label = "MelveMex",
        Icon = "@drawable/bar_icon",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize
    )]
    public class MainActivity : FormsApplicationActivity
    {
        /// <summary>
        /// Holds lowercase hex strings without separators that are compared against the certificate
        /// hash in OnServerCertificateValidationCallback. An entry matches only if it is written in
        /// exactly that form.
        /// </summary>
        private static readonly ICollection<string> CertificateWhitelist = new HashSet<string>() { "112e71fd3fb39b77f21594efa8cc4b9677ac6c46", "5582f978d3bad72fdb611ef5ebbb26904a2d4e03", "c27d852bd3948bfe51686fe7e1b9043e9cc77adf", "53f599f969c84608c4ce067b0dbc45212e162981", "6bf8feb701caeb7ce7b7c4c32c90d9c415f7b2e9" };

        /// <summary>
        /// Maps a permission request code to the task awaiting its answer. Entries are added in
        /// RequestPermissionAsync and removed once OnRequestPermissionsResult completes them.
        /// </summary>
        private readonly IDictionary<int, TaskCompletionSource<Permission>> _permissionRequestTaskCompletionSources = new Dictionary<int, TaskCompletionSource<Permission>>();
        private readonly object _permissionRequestLock = new object();
        /// <summary>
        /// Is incremented after each request so that concurrent requests get distinct codes. It is
        /// read and written only under _permissionRequestLock.
        /// </summary>
        private int _permissionRequestCode;

        protected override void OnCreate(Bundle bundle)
        {
            // When the browser is resolved, its parameterless constructor takes the activity that
            // MainApplication last stored in CrossCurrentActivity.
            global::Xamarin.Forms.DependencyService.Register<ChromeCustomTabsBrowser>();

            // Runs before the rest of startup, so that the Sentry scope and the
            // UnhandledExceptionRaiser handler are already in place while the following steps run.
            SetupSentry();

            // MvvmCross setup is finished before base.OnCreate, so the container resolutions
            // further down (the presenter and IMvxAppStart) can succeed.
            var mvxSetupSingleton = MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext);
            mvxSetupSingleton.EnsureInitialized();

            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            base.OnCreate(bundle);

            try
            {
                // Uses reflection to set ViewConfiguration's sHasPermanentMenuKey to false, so the
                // device is treated as having no hardware menu key. If the field is missing or
                // access is refused, an exception is thrown and swallowed below, and startup
                // continues unchanged.
                ViewConfiguration config = ViewConfiguration.Get(this);
                Field menuKeyField = config.Class.GetDeclaredField("sHasPermanentMenuKey");
                if (menuKeyField != null)
                {
                    menuKeyField.Accessible = true;
                    menuKeyField.SetBoolean(config, false);
                }
            }
            catch (Exception)
            {
            }


            // ServicePointManager is process-wide, so this callback applies to every connection
            // that uses it, not only to this activity.
            ServicePointManager.ServerCertificateValidationCallback += OnServerCertificateValidationCallback;
            if (!global::Xamarin.Forms.Forms.IsInitialized)
            {
                // The flag is set inside the IsInitialized check because Forms flags must be set
                // before Forms.Init runs.
                global::Xamarin.Forms.Forms.SetFlags("AppTheme_Experimental");
                global::Xamarin.Forms.Forms.Init(
                    this,
                    bundle);
            }

            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);

            global::Xamarin.Forms.Forms.Init(this, bundle);

            // Forcing UserAppTheme to Light keeps the app light whatever the system theme is.
            var mvxFormsApp = new MvxFormsApp { UserAppTheme = global::Xamarin.Forms.OSAppTheme.Light };

            LoadApplication(mvxFormsApp);

            // Registers the same instance that was loaded, so container consumers get the running
            // Forms application.
            Mvx.IoCProvider.RegisterSingleton<global::Xamarin.Forms.Application>(mvxFormsApp);

            // The as cast gives null if the registered presenter is of another type, and the
            // following line would then throw.
            Presenter = Mvx.IoCProvider.Resolve<IMvxViewPresenter>() as MvxFormsDroidPagePresenter;
            Presenter.MvxFormsApp = mvxFormsApp;
            Presenter.RegisterSubPresenter(new MasterChildPresenter(mvxFormsApp));

            this.ActionBar.SetIcon(global::Android.Resource.Color.Transparent);
            var mvxAppStart = Mvx.IoCProvider.Resolve<IMvxAppStart>();
            mvxAppStart.Start(null);
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            // Converts pixels to density-independent units. For example, 1080 × 2160 pixels at
            // density 2.625 gives about 411.4 × 822.9.
            mvxFormsApp.ScreenSize = new global::Xamarin.Forms.Size(
                Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density,
                Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density);
        }

        /// <summary>
        /// ExceptionObject is used as the inner exception only if it is an Exception; otherwise the
        /// inner exception is null. The event is written to a file and not sent.
        /// </summary>
        public void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            Exception exception = new Exception("CurrentDomainOnUnhandledException", unhandledExceptionEventArgs.ExceptionObject as Exception);
            var sentryEvent = new SentryEvent(exception);
            StoreSentryEventToJsonFile(sentryEvent);
        }


        public void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            Exception exception = new Exception("TaskSchedulerOnUnobservedTaskException", unobservedTaskExceptionEventArgs.Exception);
            var sentryEvent = new SentryEvent(exception);
            StoreSentryEventToJsonFile(sentryEvent);
        }

        /// <summary>
        /// Always writes to the same file name, so each stored event replaces the previous one.
        /// </summary>
        private void StoreSentryEventToJsonFile(SentryEvent sentryEvent)
        {
            var file = System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
                "SentryEvent.json");
            var json = JsonConvert.SerializeObject(sentryEvent);
            File.WriteAllText(file, json);
        }

        private void SetupSentry()
        {
            // Stays null if Os.Uname throws, which is why the uses below check for null.
            Android.Systems.StructUtsname uname = null;

            try
            {
                uname = Android.Systems.Os.Uname();
            }
            catch
            {
                // ignore
            }

            SentrySdk.Init(o =>
            {
                o.AttachStacktrace = true;
                // Reads the DSN from OptionsService and falls back to the fixed string when the
                // option returns null.
                o.Dsn = new CalmeTor.Core.Services.OptionsService().GetOption(CalmeTor.Core.Models.OptionIdentifiers.SentryDsn) ?? "https://00000000000000000000000000000000@o0.ingest.sentry.io/0";
                o.SendDefaultPii = true;
                o.AddInAppExclude("Polly");
                o.AddInAppExclude("Mono");
                 
                o.MaxBreadcrumbs = 25000;
                // Returning null drops the event. Cancellations are dropped first. An exception
                // carrying TraceIdentifier in its Data is tagged and skips the message filter,
                // while other exceptions whose message contains one of the three phrases are
                // dropped. Events without an exception pass all checks and are sent.
                o.SetBeforeSend((@event) =>
                {

                    Exception ex = @event.Exception;

                    if (ex is System.OperationCanceledException)
                        return null; //Nicht loggen 

                    if (ex?.Data.Contains("TraceIdentifier") == true)
                    {
                        @event.SetTag("TraceIdentifier", ex.Data["TraceIdentifier"]?.ToString() ?? "unknown");
                    }
                    else if (ex?.Message.Contains("sentryEvent gespeichert") == true ||
                          ex?.Message.Contains("Data transfer successful") == true ||
                          ex?.Message.Contains("<unlabeled event>") == true
                              )
                    {
                        return null;
                    }
                    // Requires ITelemetryIdService to be registered in the MvvmCross container by
                    // the time an event is sent.
                    @event.User.Id = Mvx.IoCProvider.Resolve<CalmeTor.Core.Services.ITelemetryIdService>().TelemetryId;
                    return @event;
                });
            });


            SentrySdk.ConfigureScope(s =>
            {
                // This scope default is replaced for each event by the telemetry id set in
                // SetBeforeSend.
                s.User.Id = "unknown";
                s.Contexts.Device.Architecture = Android.OS.Build.SupportedAbis.FirstOrDefault();
                s.Contexts.Device.Brand = Android.OS.Build.Brand;
                s.Contexts.Device.Manufacturer = Android.OS.Build.Manufacturer;
                s.Contexts.Device.Model = Android.OS.Build.Model;
                s.Contexts.OperatingSystem.Name = "Android";
                s.Contexts.OperatingSystem.KernelVersion = uname?.Release;
                s.Contexts.OperatingSystem.Version = Android.OS.Build.VERSION.SdkInt.ToString();

                // The API tag holds the numeric SDK level, while OperatingSystem.Version holds the
                // enum's name.
                s.SetTag("API", ((int)Android.OS.Build.VERSION.SdkInt).ToString());
                s.SetTag("host", Android.OS.Build.Host);
                s.SetTag("device", Android.OS.Build.Device);
                s.SetTag("product", Android.OS.Build.Product);
                s.SetTag("cpu-abis", string.Join(", ", Android.OS.Build.SupportedAbis));
                s.SetTag("build-type", "release");

                s.Environment = "production";


                if (uname != null)
                    s.Contexts["uname"] = new
                    {
                        machine = uname.Machine,
                        release = uname.Release,
                        sysname = uname.Sysname,
                        version = uname.Version
                    };

                // Fills Release from the installed package's VersionName only when the event has
                // no release yet. A missing PackageManager or package info leaves it null.
                s.AddEventProcessor(e =>
                {
                    if (string.IsNullOrEmpty(e.Release))
                        e.Release = this.PackageManager?.GetPackageInfo(this.PackageName, 0)?.VersionName;

                    return e;
                });
            });

            // Every raised exception is captured. When it is not marked handled, the process is
            // expected to end, so SentrySdk.Close is called to flush queued events first.
            AndroidEnvironment.UnhandledExceptionRaiser += (s, e) =>
            {
                var sentryEvent = new SentryEvent(e.Exception);

                sentryEvent.SetTag("Handler", "UnhandledExceptionRaiser");
                sentryEvent.SetTag("Handled", e.Handled.ToString());

                SentrySdk.CaptureEvent(sentryEvent);

                if (!e.Handled)
                    SentrySdk.Close();
            };

        }

        protected MvxFormsDroidPagePresenter Presenter { get; set; }

        /// <summary>
        /// For the Home (up) button, base is called only if HandleBackButtonEquivalent returns
        /// true, because &amp;&amp; short-circuits; otherwise the result is false.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                return (Presenter.MainPage.HandleBackButtonEquivalent() && base.OnOptionsItemSelected(item));
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Only an error value of exactly RemoteCertificateChainErrors reaches the whitelist. For
        /// example, chain errors combined with RemoteCertificateNameMismatch are not equal to it
        /// and fall through to the None comparison, which returns false.
        /// </summary>
        private static bool OnServerCertificateValidationCallback(object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                // Formats each hash byte as two lowercase hex digits; for example, the bytes 0x0A
                // and 0xFF become "0aff".
                var certificateHash = string.Join(string.Empty,
                    certificate.GetCertHash().Select(h => h.ToString("x2")));

                return CertificateWhitelist.Contains(certificateHash);
            }

            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Returns a completed task if the permission is already granted. Otherwise it stores a
        /// task under the current request code and asks Android. For example, two overlapping calls
        /// get codes 0 and 1 and are resolved separately.
        /// </summary>
        public Task<Permission> RequestPermissionAsync(string permission)
        {
            if (CheckSelfPermission(permission) == Permission.Granted)
            {
                return Task.FromResult(Permission.Granted);
            }
            var tcs = new TaskCompletionSource<Permission>();

            // first lock
            lock (_permissionRequestLock)
            {
                _permissionRequestTaskCompletionSources[_permissionRequestCode] = tcs;
                var permissions = new[] { permission };
                RequestPermissions(permissions, _permissionRequestCode);
                _permissionRequestCode++;
            }

            return tcs.Task;
        }

        public override void OnRequestPermissionsResult(int requestCode,
            string[] permissions,
            [GeneratedEnum] Permission[] grantResults)
        {
            // second lock
            lock (_permissionRequestLock)
            {
                if (_permissionRequestTaskCompletionSources.TryGetValue(requestCode, out var tcs))
                {
                    // Only single-permission requests are made here. Any other array length,
                    // including an empty one, gives Denied.
                    tcs.TrySetResult(grantResults.Length == 1 ? grantResults[0] : Permission.Denied);
                    // we can't remove the entries when starting the requesting task because multiple requests can run 
                    // in the same time. Instead we must remove the entry once its finished:
                    _permissionRequestTaskCompletionSources.Remove(requestCode);
                    return;
                }
            }

            // Codes not found in the dictionary are passed on to Xamarin.Essentials, the ZXing
            // permissions handler and the base class. Codes that were found return early and are
            // not passed on.
            global::Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
