/*
 * Page that hosts the medical cases list and, once built, fills its toolbar with the default menu
 * plus a leading "Neu" item that runs the view model's create command.
 */
using CalmeTor.Forms.Services;
using CalmeTor.Core.ViewModels.Documentation.CaseSelection;
using CalmeTor.Forms.Attributes;
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Documentation.MedicalCases
{
    [PresentedAsChild]
    public partial class MedicalCasesListPage : ContentPage
    {
        public MedicalCasesListPage()
        {
            InitializeComponent();

            AddToolbarItemsToPage(this);
        }

        private void AddToolbarItemsToPage(Page page)
        {
            // The service must already be registered in the MvvmCross container when the page is
            // constructed.
            var toolbarService = Mvx.IoCProvider.Resolve<IToolbarService>();
            toolbarService.AddDefaultMenu(page, true, true, true, true, true, true, true);

            // Index 0 puts "Neu" before the default items; BindingContext is cast only on tap, so
            // it must be a MedicalCasesListViewModel by then.
            page.ToolbarItems.Insert(0,
                    new ToolbarItem("Neu", "Plus_Zeichen_Icon_WEISS.png", () => { ((MedicalCasesListViewModel)BindingContext).CreateNewMedicalCaseCommand.Execute(null); }));

        }
    }
}
