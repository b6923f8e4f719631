/*
 * Sets up the patient page's toolbar. After loading its XAML, it adds two items through the
 * toolbar service from the MvvmCross container, and each item forwards a tap to a command on the
 * view model.
 */
using CalmeTor.Core.ViewModels.Contacts;
using CalmeTor.Forms.Attributes;
using MvvmCross;
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages.Contacts
{
    [PresentedAsChild]
    public partial class ViewPatientPage : ContentPage
    {
        public ViewPatientPage()
        {
            InitializeComponent();

            var toolbarService = Mvx.IoCProvider.Resolve<Services.IToolbarService>();
            toolbarService.AddButton(this, new ToolbarItem("Aus Karte aktualisieren", "update_from_smartcard_24dp.png", () =>
            {
                // BindingContext is read at tap time, so by then it must be a
                // ViewPatientViewModel, or the cast throws.
                var viewModel = (ViewPatientViewModel)BindingContext;
                viewModel.UpdateFromEhealthCardCommand.Execute(null);
            }));

            var editToolbarItem = new ToolbarItem(Core.Resources.Contacts.Edit, null, () =>
            {
                var viewModel = (ViewPatientViewModel)BindingContext;
                viewModel.EditPatientCommand.Execute(null);
            });
            // Only on UWP does the edit item get a glyph icon. Elsewhere its icon stays null.
            if (Device.RuntimePlatform == "UWP")
            {
                editToolbarItem.IconImageSource = new FontImageSource()
                {
                    FontFamily = "Segoe MDL2 Assets",
                    Glyph = "\uE70F",
                };
            }
            toolbarService.AddButton(this, editToolbarItem);
        }
    }
}
