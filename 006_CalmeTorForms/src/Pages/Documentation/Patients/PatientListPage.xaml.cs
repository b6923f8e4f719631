/*
 * Builds the patient list's toolbar on construction: the default menu from the IoC-resolved
 * toolbar service, then two items whose taps run commands on the page's view model.
 */
using CalmeTor.Core.ViewModels.Documentation.CaseSelection;
using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Services;
using MvvmCross;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Documentation.Patients {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [PresentedAsMaster]
    public partial class PatientListPage : ContentPage, IPageWithToolbar {
        public PatientListPage() {
            InitializeComponent();

            AddToolbarItemsToPage(this);
        }

        public void AddToolbarItemsToPage(Page page) {
            Mvx.IoCProvider.Resolve<IToolbarService>().AddDefaultMenu(page, true, true, true, true, true, true, true);

            // Both items go in at index 0, so the later insert ends up first: the final order is
            // Neu, Aus Karte, then the default items.
            page.ToolbarItems.Insert(0,
                new ToolbarItem(
                    "Aus Karte",
                    "add_smartcard_24dp.png",
                    () => ((PatientListViewModel)page.BindingContext).ImportEhealthCardCommand.Execute(null),
                    priority: 0));

            page.ToolbarItems.Insert(0,
                new ToolbarItem(
                    "Neu",
                    "ic_person_add_white_24dp.png",
                    () => ((PatientListViewModel)page.BindingContext).CreatePatientCommand.Execute(null),
                    priority: 0));
        }
    }
}
