using System.Threading.Tasks;

namespace CalmeTor.Core.ViewModels.BaseClasses
{
    public interface IRefreshableViewModel
    {
        Task RefreshAsync();
    }

    public interface IViewModelWithBackHandler
    {
        /// <summary>False when the view model keeps the page open.</summary>
        bool OnBackPressed();
    }

    public interface IResultNonBlockingViewModel
    {
        void Unblock();
    }

    public interface IViewModelWithDirtyFlag
    {
        bool CanINavigateToAndNotLoseInformation(object viewModel);
        void RevertChanges();
    }
}
