/*
 * Adds four toolbar entries to a documentation filter page and forwards each tap to an async
 * command on the page's view model. The constructor builds the XAML tree, then passes the entries
 * to a toolbar service taken from the MvvmCross container. Each handler first checks the
 * BindingContext type, so a tap does nothing until a matching view model is bound.
 */
using System;
using CalmeTor.Core.Models;
using CalmeTor.Core.Models.Documentation;
using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Services;
using CalmeTor.Core.ViewModels.Documentation.CaseSelection;
using MvvmCross;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Documentation
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[PresentedAsChild]
	public partial class DocFilterSelectionPage : Xamarin.Forms.ContentPage
	{
		public DocFilterSelectionPage()
		{
			InitializeComponent();
			AddToolbarItemsToPage(this);
		}

        public void AddToolbarItemsToPage(Xamarin.Forms.Page page)
        {
            var printAllMenuItem = new MenuItem("Doku ausführlich", PrintAction);
            var printOverviewMenuItem = new MenuItem("Doku Übersicht", PrintoverviewAction);
            var showEncounterListMenuItem = new MenuItem("Besuche", ShowEncounterListAction);
            var blobManagementMenuItem = new MenuItem("Bilder-/Dokumenten-Verwaltung", BlobManagement);

            // The order of this array is the order in which the entries reach the toolbar service.
            MenuItem[] menuItemList = {

                                 printAllMenuItem,
                                 printOverviewMenuItem,
                                 showEncounterListMenuItem,
                                 blobManagementMenuItem
            };

            // The service is looked up during construction, so the IoC setup must already be done
            // before this page is created.
            var toolbarService = Mvx.IoCProvider.Resolve<IToolbarService>();
            toolbarService.AddMenu(this, menuItemList);
        }

        private async void PrintAction()
        {
            if(this.BindingContext is DocFilterSelectionViewModel viewModel)
            {
                await viewModel.PrintAllCommand.ExecuteAsync();
            }
        }

        private async void PrintoverviewAction()
        {
            if (this.BindingContext is DocFilterSelectionViewModel viewModel)
            {
                await viewModel.PrintOverviewCommand.ExecuteAsync();
            }
        }

        private async void ShowEncounterListAction()
        {
            // This handler tests for DocFilterPregnancySelectionViewModel, not
            // DocFilterSelectionViewModel, so it runs only when that type is bound.
            if (this.BindingContext is DocFilterPregnancySelectionViewModel viewModel)
            {
                await viewModel.ShowEncounterListCommand.ExecuteAsync();
            }
        }

        private async void BlobManagement()
        {
            if (this.BindingContext is DocFilterSelectionViewModel viewModel)
            {
                await viewModel.ShowBlobDataCommand.ExecuteAsync();
            }
        }
    }
}
