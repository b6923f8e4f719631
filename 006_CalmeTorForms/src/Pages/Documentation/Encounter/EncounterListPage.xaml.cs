/*
 * Builds the encounter list page and gives it toolbar actions that each run a command on the
 * EncounterListViewModel in BindingContext. The constructor loads the XAML, then adds two print
 * entries through the IoC-resolved toolbar service and inserts two icon buttons into ToolbarItems.
 * Handlers read the view model only when tapped.
 */
using System;
using CalmeTor.Core.ViewModels.Documentation;
using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MenuItem = CalmeTor.Forms.Services.MenuItem;

namespace CalmeTor.Forms.Pages.Documentation.Encounter
{
    [PresentedAsChild]
    public partial class EncounterListPage : ContentPage
    {
        public EncounterListPage()
        {
            InitializeComponent();

            AddToolbarItemsToPage(this);
        }

        private void AddToolbarItemsToPage(Page page)
        {
            var toolbarService = MvvmCross.Mvx.IoCProvider.Resolve<IToolbarService>();
            var printMenuItem = new MenuItem("Doku ausführlich", PrintAction);
            var printOverviewMenuItem = new MenuItem("Doku Übersicht", PrintoverviewAction);
            var actionsToAdd = new[]
            {
                printMenuItem,
                printOverviewMenuItem,
            };

            MvvmCross.Mvx.IoCProvider.Resolve<IToolbarService>().AddMenu(page, actionsToAdd);

            // Inserting at 0 and then 1 puts "Neu" first and the sharing button second, ahead of
            // items already in ToolbarItems; both lambdas cast BindingContext directly, so they
            // expect an EncounterListViewModel by tap time.
            page.ToolbarItems.Insert(0, new ToolbarItem("Neu", "baby_weiss.png", () => {
                ((EncounterListViewModel)page.BindingContext).ShowOldDocumentationsCommand.Execute();
            }));

            page.ToolbarItems.Insert(1, new ToolbarItem("Dokumentation teilen", "People_Icon_WEISS.png", () => {
                ((EncounterListViewModel)page.BindingContext).ShowPractitonerInfoCommand.ExecuteAsync(null);
            }));

        }

        private async void PrintAction()
        {
            // The as-cast turns a tap into a no-op when the binding context is missing or another
            // type.
            EncounterListViewModel viewModel = (BindingContext as EncounterListViewModel);
            if (viewModel != null)
            {
                await viewModel.PrintAllCommand.ExecuteAsync(null);
            }

        }
        private async void PrintoverviewAction()
        {
            EncounterListViewModel viewModel = (BindingContext as EncounterListViewModel);
            if (viewModel != null)
            {
                await viewModel.PrintOverviewCommand.ExecuteAsync(null);
            }

        }
    }
}
