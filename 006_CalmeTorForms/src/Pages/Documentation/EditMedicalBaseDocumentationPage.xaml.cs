/*
 * Builds a page with one toolbar save item that runs the bound view model's SaveCommand, gives it
 * a font-glyph icon on UWP, and registers it through a toolbar service resolved from the MvvmCross
 * container.
 */
using MvvmCross;
using CalmeTor.Core.Resources;
using CalmeTor.Core.ViewModels.Documentation;
using CalmeTor.Forms.Attributes;
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages.Documentation
{
    [PresentedAsChild]
    public partial class EditMedicalBaseDocumentationPage : ContentPage
    {
        public EditMedicalBaseDocumentationPage()
        {
            InitializeComponent();

            // BindingContext is read when the item is tapped, not here, so it can be assigned
            // after construction.
            var saveButton = new ToolbarItem(General.Save, null, () => { (BindingContext as EditMedicalBaseDocumentationViewModel).SaveCommand.Execute(null); });

            // Other platforms keep the null icon and show only the General.Save title.
            if (Device.RuntimePlatform == "UWP")
            {
                saveButton.IconImageSource = new FontImageSource()
                {
                    FontFamily = "Segoe MDL2 Assets",
                    Glyph = "\xE8FB",
                };
            }

            var toolbar = Mvx.IoCProvider.Resolve<Services.IToolbarService>();
            toolbar.AddButton(this, saveButton);

        }
    }
}
