/*
 * A Forms page with a toolbar save button that runs the bound view model's save command, and a
 * check for whether the bound comment text is blank.
 */
using CalmeTor.Core.ViewModels.Contacts;
using CalmeTor.Core.ViewModels.Documentation.Mios;
using CalmeTor.Forms.Services;
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Documentation.Mios
{
    public partial class AllMioPage : ContentPage
    {
        public bool CommentIsEmpty
        {
            get
            {
                var commentViewModel = BindingContext as EditCommentViewModel;
                // This is also true when the binding context is not an EditCommentViewModel,
                // because the null-conditional then gives null.
                return string.IsNullOrWhiteSpace(commentViewModel?.Comment);
            }
        }
        public AllMioPage()
        {
            InitializeComponent();
            var toolbarService = Mvx.IoCProvider.Resolve<IToolbarService>();
            toolbarService.AddButton(this, new ToolbarItem("Speichern", null, () => Save()));
        }

        public void Save()
        {
            // The binding context must be a BaseViewModel, or this direct cast fails.
            var vm = (BaseViewModel)this.BindingContext;
            vm.SaveCommand.Execute(null);
        }
    }
}
