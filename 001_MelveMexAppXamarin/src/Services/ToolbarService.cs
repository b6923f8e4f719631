/*
 * Adds toolbar buttons and a secondary overflow menu to Xamarin.Forms pages, handing all of its
 * services straight to AbstractToolbarService. AddButton adds one item to the page. AddMenu clears
 * every existing toolbar item, including buttons added earlier, and adds one secondary item for
 * each MenuItem.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CalmeTor.Core.Services;
using CalmeTor.Forms.Services;
using MvvmCross.Navigation;
using Xamarin.Forms;
using MenuItem = CalmeTor.Forms.Services.MenuItem;

namespace CalmeTor.Droid.Services
{
    public class ToolbarService : AbstractToolbarService
    {
        public ToolbarService(
            IMvxNavigationService navigationService,
            IAlertsService alertsService,
            IExternalApplicationsService externalApplicationsService,
            IRequestPermissionService requestPermissionService,
            ILicenseSystemService licenseSystemService,
            IGarleLixAuthenticationService garleLixAuthenticationService,
            ISentryService sentryService
        ) : base(navigationService ,alertsService, externalApplicationsService, requestPermissionService, licenseSystemService, garleLixAuthenticationService, sentryService)
        {
        }

        public override void AddButton(Page page, ToolbarItem item)
        {
            page.ToolbarItems.Add(item);
        }

        public override void AddMenu(Page page, IEnumerable<MenuItem> items)
        {
            page.ToolbarItems.Clear();
            // Priority goes up before each use, so items get 1, 2, 3 and so on in enumeration
            // order.
            int priority = 0;
            foreach (MenuItem menuItem in items)
            {
                // Copying the action into a local makes each closure keep its own item's action.
                var currentAction = menuItem.Action;
                ToolbarItem item = new ToolbarItem(menuItem.Name, null, () =>
                {
                    // Each tap starts a new thread that sleeps 10 ms and then runs the action, so
                    // the tap handler returns at once and the action runs off the UI thread.
                    var thread = new Thread(() =>
                    {
                        Thread.Sleep(10);
                        currentAction();
                    });
                    thread.Start();
                }, ToolbarItemOrder.Secondary, priority = priority + 1);
                page.ToolbarItems.Add(item);
            }
        }
    }
}
