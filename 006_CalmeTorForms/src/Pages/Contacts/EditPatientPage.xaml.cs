/*
 * Builds the patient edit page and adds a toolbar Save item, registered through the resolved
 * IToolbarService, that runs the bound EditPatientViewModel's SaveCommand.
 */
using CalmeTor.Core.Resources;
using CalmeTor.Core.ViewModels.Contacts;
using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Services;
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages.Contacts
{
    [PresentedAsChild]
    public partial class EditPatientPage
    {
        public EditPatientPage()
        {
            InitializeComponent();
            var saveButton = new ToolbarItem(General.Save, null, () =>
            {
                // BindingContext is read when the item is tapped and must then be an
                // EditPatientViewModel; any other type throws InvalidCastException.
                var viewModel = (EditPatientViewModel)BindingContext;
                viewModel.SaveCommand.Execute(null);
            });
            
            // Only UWP gets a font-glyph icon; elsewhere the item has no icon.
            if (Device.RuntimePlatform == Device.UWP)
            {
                saveButton.IconImageSource = new FontImageSource { FontFamily = "Segoe MDL2 Assets", Glyph = "\xE8FB" };
            }

            var toolbarService = MvvmCross.Mvx.IoCProvider.Resolve<IToolbarService>();
            toolbarService.AddButton(this, saveButton);
        }
    }
}
