using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace CalmeTor.Core.ViewModels.BaseClasses
{
    public interface IRefreshableViewModel
    {
        Task RefreshAsync();
    }

    public static class RefreshableViewModelExtensions
    {
        /// <summary>Opens the page of <typeparamref name="TViewModel"/> and reads this page's data again once it is closed.</summary>
        public static async Task NavigateAndRefresh<TViewModel, TParameter>(this IRefreshableViewModel viewModel, IMvxNavigationService navigationService, TParameter parameter)
            where TViewModel : IMvxViewModel<TParameter, bool>
        {
            await navigationService.Navigate<TViewModel, TParameter, bool>(parameter);
            await viewModel.RefreshAsync();
        }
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
