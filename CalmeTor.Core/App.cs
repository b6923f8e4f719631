/*
 * Registers the core services as lazy singletons, which are built on first resolve, and picks the
 * first screen: PIN input when the database file exists, otherwise PIN setup.
 */
using CalmeTor.Core.Database;
using CalmeTor.Core.Services;
using CalmeTor.Core.ViewModels;
using MelveMex.Sync.Client.Services;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace CalmeTor.Core
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IOptionsService, OptionsService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ITelemetryIdService, TelemetryIdService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IUrlListService, UrlListService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IGarleLixAuthenticationService, GarleLixAuthenticationService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISentryService, SentryService>();
            // The app start is itself resolved from the container, which passes the navigation
            // service to its constructor.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxAppStart, AppStart>();
        }
    }

    /// <summary>The first page: the PIN login, or on the first start (no database yet) setting the PIN.</summary>
    public class AppStart : IMvxAppStart
    {
        private readonly IMvxNavigationService _navigationService;

        public AppStart(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public bool IsStarted { get; private set; }

        public void Start(object hint = null)
        {
            IsStarted = true;
            // Only the file's presence is checked and no connection is opened, since no PIN is
            // known yet; the context is disposed right away.
            using var database = new DatabaseContext();
            if (database.Exists)
            {
                // Start is synchronous, so it waits for the navigation to finish before returning.
                _navigationService.Navigate<PinInputViewModel>().GetAwaiter().GetResult();
            }
            else
            {
                _navigationService.Navigate<PinResetViewModel>().GetAwaiter().GetResult();
            }
        }
    }
}
