/*
 * Builds a child page with a save button in its toolbar. Tapping the button runs the save command
 * of the view model bound to the page. The button is registered through a toolbar service resolved
 * from the MvvmCross container.
 */
using CalmeTor.Core.ViewModels.Documentation;
using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Services;
using MvvmCross;
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages.Documentation
{
    [PresentedAsChild]
    public partial class EditPatientDocumentationPage : ContentPage
    {
        public EditPatientDocumentationPage()
        {
            InitializeComponent();

            #region ToolbarItem
            var toolbarItem = new ToolbarItem(Core.Resources.General.Save, null, () =>
            {
                // BindingContext is read when the button is tapped, not at construction. The cast
                // throws unless it holds an EditPatientDocumentationViewModel.
                var model = (EditPatientDocumentationViewModel)BindingContext;
                model.SaveCommand.Execute(null);
            }, ToolbarItemOrder.Default);

            // Only UWP gets a font glyph icon; other platforms keep the null icon passed above.
            if (Device.RuntimePlatform == Device.UWP)
            {
                toolbarItem.IconImageSource = new FontImageSource
                {
                    FontFamily = "Segoe MDL2 Assets",
                    Glyph = "\uE8FB"
                };
            }


            Mvx.IoCProvider.Resolve<IToolbarService>().AddButton(this, toolbarItem);
            #endregion
        }
    }
}
