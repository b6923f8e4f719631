/*
 * Builds the comment-editing page and adds a Save toolbar button that runs the view model's
 * SaveCommand.
 */
using CalmeTor.Core.ViewModels.Contacts;
using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Services;
using MvvmCross;
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages.Contacts
{
    [PresentedAsChild]
    public partial class EditCommentPage : ContentPage
    {
        public EditCommentPage()
        {
            InitializeComponent();
            // The cast assumes BindingContext is an EditCommentViewModel by the time Save is
            // tapped; any other context throws.
            Mvx.IoCProvider.Resolve<IToolbarService>().AddButton(this, new ToolbarItem(Core.Resources.General.Save, null,
                () => ((EditCommentViewModel)BindingContext).SaveCommand.Execute(null)));
        }
    }
}
