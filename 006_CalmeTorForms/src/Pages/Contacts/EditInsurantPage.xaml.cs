/*
 * Builds a page with a Save toolbar button that runs the bound edit view model's SaveCommand,
 * added through a toolbar service from the MvvmCross container.
 */
using MelveMex.Sync.AppData;
using CalmeTor.Core.Resources;
using CalmeTor.Core.ViewModels.Contacts;
using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Controls;
using CalmeTor.Forms.Services;
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Contacts
{
    [PresentedAsChild]
    public partial class EditInsurantPage : ContentPage
    {
        public EditInsurantPage()
        {
            InitializeComponent();

            // The cast runs at tap time, so BindingContext must be an EditInsurantViewModel by
            // then or the tap throws InvalidCastException.
            ToolbarItem saveItem = new ToolbarItem(Core.Resources.General.Save, null, 
            () => { EditInsurantViewModel viewModel = (EditInsurantViewModel)BindingContext; viewModel.SaveCommand.Execute(null); });

            // Only UWP gets a font icon; other platforms keep the button without one.
            if (Device.RuntimePlatform == Device.UWP)
            {
                saveItem.IconImageSource = new FontImageSource() { FontFamily = "Segoe MDL2 Assets", Glyph = "\xE8FB" };
            }

            IToolbarService toolbarService = Mvx.IoCProvider.Resolve<IToolbarService>();
            toolbarService.AddButton(this, saveItem);
        }
    }
}
