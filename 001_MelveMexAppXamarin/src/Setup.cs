/*
 * MvvmCross Android setup. It creates the app and registers the platform services in the IoC
 * container ahead of the base first-chance initialization. After the base last-chance step it
 * registers the release notes service. It then builds the Forms page presenter and publishes it as
 * the global view presenter. Two lifetimes are mixed: RegisterType entries yield a new instance
 * per resolve, while LazyConstructAndRegisterSingleton entries are built once on first resolve and
 * then shared.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CalmeTor.Core;
using CalmeTor.Core.Database;
using CalmeTor.Core.Services;
using CalmeTor.Core.ViewModels.Documentation;
using CalmeTor.Droid.Presenters;
using CalmeTor.Droid.Services;
using CalmeTor.Droid.Services.NumberPicker;
using CalmeTor.Droid.SmartCard;
using CalmeTor.Forms.Presenters;
using CalmeTor.Forms.Services;
using MelveMex.SmartCard.Core;
using MelveMex.Sync.Client.Services;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using SQLitePCL;

namespace CalmeTor.Droid
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class Setup : MvxAndroidSetup
    {
        protected override IMvxApplication CreateApp() => new App();

        protected override void InitializeFirstChance()
        {
            // SQLitePCL needs its provider initialised before any SQLite use, so this runs first,
            // ahead of any DatabaseContext creation.
            Batteries_V2.Init();
            Mvx.IoCProvider.RegisterSingleton<ILocalisationService>(new LocalisationService());
            Mvx.IoCProvider.RegisterType<IAlertsService, AlertsService>();
            Mvx.IoCProvider.RegisterType<ILoginSsoService, LoginSsoService>();
            Mvx.IoCProvider.RegisterType<ILicenseSystemService, LicenseSystemService>();
            Mvx.IoCProvider.RegisterType<ICryptoService, Services.CryptoService>();
            Mvx.IoCProvider.RegisterType<IConnectionsService, HttpConnectionsService>();
            Mvx.IoCProvider.RegisterType<IAppPairingService, AppPairingService>();
            Mvx.IoCProvider.RegisterType<IAppTransferService, AppTransferService>();
            Mvx.IoCProvider.RegisterType<IVersionService, VersionService>();
            Mvx.IoCProvider.RegisterType<IToolbarService, ToolbarService>();
            Mvx.IoCProvider.RegisterType<INumberPickerService, NumberPickerService>();
            Mvx.IoCProvider.RegisterType<ILocationService, LocationService>();
            Mvx.IoCProvider.RegisterType<IExternalApplicationsService, ExternalApplicationsService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IUptimeService, UptimeService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPathsService, PathsService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IRequestPermissionService, RequestPermissionService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ICardTerminalService, CardTerminalService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IStartupService, StartupService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxFormsPageLoader, DroidPageLoader>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISyncServerDemoDatenService, SyncServerDemoDatenService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBarcodeService, BarcodeService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDeviceService, DeviceService>();
            // Registers a factory rather than a context: resolving Func<DatabaseContext> gives a
            // delegate, and every call of that delegate creates a fresh DatabaseContext.
            Mvx.IoCProvider.RegisterType<Func<DatabaseContext>>(() => () => new DatabaseContext());
            
            // Called only after all registrations above, so the base initialization already sees
            // them.
            base.InitializeFirstChance();
        }

        protected override void InitializeLastChance()
        {
            base.InitializeLastChance();
            // IOptionsService is resolved inside the factory, at the time IReleaseNotesService is
            // requested, not at registration; "android" is passed as a fixed platform argument.
            Mvx.IoCProvider.RegisterType<IReleaseNotesService>(() => new ReleaseNotesService(Mvx.IoCProvider.Resolve<IOptionsService>(), "android"));
        }

        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            // The same presenter instance is both registered as IMvxViewPresenter and returned to
            // the framework, so resolvers get the one actually in use.
            var presenter = new MvxFormsDroidPagePresenter(Mvx.IoCProvider.Resolve<IMvxLogProvider>());
            Mvx.IoCProvider.RegisterSingleton<IMvxViewPresenter>(presenter);
            return presenter;
        }
    }
}
