/*
 * Builds a page whose Save toolbar button runs the bound view model's save command. On UWP the
 * button gets a font glyph icon, and the button is attached through a toolbar service resolved
 * from the MvvmCross container.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Services;
using CalmeTor.Core.Resources;
using MvvmCross;

namespace CalmeTor.Forms.Pages.Contacts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [PresentedAsChild]
    public partial class EditMedicalCasePage : ContentPage
    {
        public EditMedicalCasePage()
        {
            InitializeComponent();
            var toolbarItem = new ToolbarItem(Core.Resources.General.Save, null, () =>
            {
                // The cast runs at tap time, so BindingContext must then be an
                // EditMedicalCaseViewModel, or the tap throws.
                var viewModel = (Core.ViewModels.Contacts.EditMedicalCaseViewModel)BindingContext;
                viewModel.SaveCommand.Execute(null);
            });
            // Only UWP sets an icon source, and other platforms keep the null icon.
            if (Device.RuntimePlatform == Device.UWP)
            {
                toolbarItem.IconImageSource = new FontImageSource()
                {
                    FontFamily = "Segoe MDL2 Assets",
                    Glyph = "\uE8FB",
                };
            }
            // The toolbar service must already be registered in the MvvmCross container when the
            // page is constructed.
            Mvx.IoCProvider.Resolve<IToolbarService>().AddButton(this, toolbarItem); 
        }
    }
}
