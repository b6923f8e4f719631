/*
 * Builds the standard overflow menu for a page from up to eight optional MenuItems and hands the
 * list to the platform-specific AddMenu. Each item's callback navigates, shows a dialog or calls a
 * service. After a navigation entry, the page's view model is refreshed when its BindingContext
 * implements IRefreshableViewModel, so data changed on the pushed screen shows up on return. The
 * authentication and license services gate the QR-code entry and the upgrade dialog. Subclasses
 * supply AddButton and AddMenu and reach navigation, alerts and external apps through protected
 * properties.
 */
using System;
using System.Collections.Generic;

using CalmeTor.Core.Models;
using CalmeTor.Core.Presentation;
using CalmeTor.Core.Resources;
using CalmeTor.Core.Services;
using CalmeTor.Core.ViewModels;
using CalmeTor.Core.ViewModels.BaseClasses;
using CalmeTor.Core.ViewModels.Sync;
using CalmeTor.Core.ViewModels.TelephoneConsultation;

using MvvmCross.Navigation;

using Xamarin.Essentials;
using NetworkAccess = Xamarin.Essentials.NetworkAccess;
using Xamarin.Forms;

namespace CalmeTor.Forms.Services
{
    public abstract class AbstractToolbarService : IToolbarService
    {
        private readonly IRequestPermissionService _requestPermissionService;
        private readonly ILicenseSystemService _licenseSystemService;
        private readonly IGarleLixAuthenticationService _garleLixAuthenticationService;
        private readonly ISentryService _sentryService;

        /// <summary>
        /// Navigation, alerts and external-app services are exposed to subclasses as protected
        /// properties; the other four services stay private and are used only by the menu
        /// callbacks.
        /// </summary>
        protected AbstractToolbarService(IMvxNavigationService navigationService, IAlertsService alertsService, IExternalApplicationsService externalApplicationsService,
            IRequestPermissionService requestPermissionService, ILicenseSystemService licenseSystemService, IGarleLixAuthenticationService garleLixAuthenticationService, ISentryService sentryService)
        {
            NavigationService = navigationService;
            AlertsService = alertsService;
            ExternalApplicationsService = externalApplicationsService;
            _requestPermissionService = requestPermissionService;
            _licenseSystemService = licenseSystemService;
            _garleLixAuthenticationService = garleLixAuthenticationService;
            _sentryService = sentryService;
        }

        public abstract void AddButton(Page page, ToolbarItem item);

        public abstract void AddMenu(Page page, IEnumerable<MenuItem> items);

        protected IMvxNavigationService NavigationService { get; }
        protected IAlertsService AlertsService { get; }
        protected IExternalApplicationsService ExternalApplicationsService { get; }

        /// <summary>
        /// Every flag defaults to true, so callers switch entries off rather than on. Entries are
        /// added in this fixed order, and showSendGarlelixData adds two items.
        /// </summary>
        public void AddDefaultMenu(Page page, bool showTelephoneConsultation = true, bool showSettings = true,
            bool showApp = true, bool showLogout = true, bool showQrCodeCreate = true, bool showVollVersion = true, bool showSendGarlelixData = true)
        {
            var menus = new List<MenuItem>();

            if (showTelephoneConsultation)
            {
                menus.Add(new MenuItem(General.TelefonConsultation,
                    async () =>
                    {
                        // The refresh below runs only after the awaited Navigate call returns.
                        await NavigationService.Navigate<SelectContactViewModel>();
                        // The page captured here is the one passed to AddDefaultMenu, and its
                        // BindingContext is checked at tap time, not when the menu is built.
                        if (page.BindingContext is IRefreshableViewModel refreshableViewModel)
                        {
                            await refreshableViewModel.RefreshAsync();
                        }
                    }));
            }

            if (showSettings)
            {
                menus.Add(new MenuItem(General.Settings, async () =>
                {
                    await NavigationService.Navigate<SettingsViewModel>();
                    if (page.BindingContext is IRefreshableViewModel refreshableViewModel)
                    {
                        await refreshableViewModel.RefreshAsync();
                    }
                }));
            }

            if (showApp)
            {
                menus.Add(new MenuItem(General.ConnecttoMelveMexPC, async () =>
                {
                    await NavigationService.Navigate<PairingCodeViewModel>();
                    if (page.BindingContext is IRefreshableViewModel refreshableViewModel)
                    {
                        await refreshableViewModel.RefreshAsync();
                    }
                }));
            }

            if (showLogout)
            {
                // Logout is requested as a LogoutHint through ChangePresentation; this callback is
                // synchronous and awaits nothing.
                menus.Add(new MenuItem(General.Logout, () => NavigationService.ChangePresentation(new LogoutHint())));
            }

            if (showQrCodeCreate)
            {
                menus.Add(new MenuItem(General.Accessdatabackup, async () =>
                {
                    // Users who are not authenticated for the QrCode operation get an explanatory
                    // alert instead of the navigation.
                    var isAuthenticated = _garleLixAuthenticationService.CheckUserAuthentication(GarleLixOperationType.QrCode);
                    if (!isAuthenticated)
                    {
                        await AlertsService.DisplayAlertAsync("QR-Code anzeigen nicht möglich",
                            "Ein QR-Code kann nur mit einer GarleLix-Vollversion erstellt werden. Bitte melden Sie sich an.", General.Ok);
                    }
                    else
                    {
                        await NavigationService.Navigate<ShowQrCodeViewModel>();
                    }
                }));
            }

            if (showVollVersion)
            {
                menus.Add(new MenuItem(General.UpdateFullVersion, async () =>
                {
                    // Users who already have a subscription only get a notice; the three-way
                    // dialog is shown only to others.
                    var isSubscribed = _licenseSystemService.IsSubscribed();
                    if (isSubscribed)
                    {
                        await AlertsService.DisplayAlertAsync("Hinweis", "Sie benutzen bereits die GarleLix Vollversion.", General.Ok);
                    }
                    else
                    {
                        // Display returns the label of the tapped button, which is compared below
                        // against the same General strings. Platforms other than Android pass null
                        // as the second button.
                        var choice = await AlertsService.Display(
                            "Wechsel zur GarleLix Vollversion",
                            "Wechseln Sie hier zur GarleLix Vollversion.",
                            General.DialogOption_AlreadyRegistered,
                            DeviceInfo.Platform == DevicePlatform.Android ? General.DialogOption_OrderFullVersion : null,
                            General.DialogOption_Back);

                        if (choice.Equals(General.DialogOption_OrderFullVersion))
                        {
                            await Browser.OpenAsync(new Uri("https://www.melvemex.example/bestellung"));
                        }
                        else if (choice.Equals(General.DialogOption_AlreadyRegistered))
                        {
                            // Authentication is attempted only with full internet access; any
                            // other NetworkAccess value shows the no-internet alert instead.
                            var network = Connectivity.NetworkAccess;

                            if (network != NetworkAccess.Internet)
                            {
                                await AlertsService.DisplayAlertAsync(
                                    General.NoInternetAlertTitle,
                                    General.NoInternetAlertMessage,
                                    "Ok");
                            }
                            else
                            {
                                await _garleLixAuthenticationService.Authenticate();
                            }
                        }
                        else if (!choice.Equals(General.DialogOption_Back))
                        {
                            // Any label other than the three known options gives an error alert;
                            // choosing Back closes without a message.
                            await AlertsService.DisplayAlertAsync("Loginfehler", "Benutzerauswahl nicht unterstützt.", "Ok");
                        }
                    }
                }));
            }

            if (showSendGarlelixData)
            {
                menus.Add(new MenuItem("Datensicherung an MelveMex senden", async () =>
                {
                    // Both send entries ask the same yes/no question, and only a yes continues.
                    var shouldSendData = await AlertsService.DisplayAlertAsync(General.ShareDataTitle, General.ShareDataByMenu,
                        General.Yes, General.No);
                    if (shouldSendData)
                    {
                        // The share call is awaited, so the toast appears after it completes.
                        await _sentryService.ShareDataWithMelveMex();
                        AlertsService.DisplayToast("Datensicherung wurde erzeugt!");
                    }
                }));

                menus.Add(new MenuItem("Fehlerbericht an MelveMex senden", async () =>
                {
                    var shouldSendData = await AlertsService.DisplayAlertAsync(General.ShareDataTitle, General.ShareDataByMenu,
                        General.Yes, General.No);
                    if (shouldSendData)
                    {
                        // This call is not awaited, so the toast follows as soon as it returns.
                        _sentryService.SendMelvemexDataToSentry();
                        AlertsService.DisplayToast("Erfolgreich versendet!");
                    }
                }));
            }

            // AddMenu is called even when every flag is false and the list is empty.
            AddMenu(page, menus);
        }
    }
}
