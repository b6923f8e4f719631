/*
 * Routes the hardware back button and a software equivalent through one set of checks before
 * popping the navigation stack. The current view model may veto the back, a back on the root page
 * asks the MVVM presenter to minimize the app, and unsaved changes defer the pop to a confirmation
 * dialog. Otherwise the closing view model is unblocked and the page underneath is refreshed
 * before the base class pops.
 */
using System.Linq;
using MvvmCross.Presenters;
using Xamarin.Forms;
using CalmeTor.Core.Presentation;
using CalmeTor.Core.ViewModels;
using CalmeTor.Core.ViewModels.BaseClasses;

namespace CalmeTor.Forms.Pages
{
    public class MainPage : NavigationPage
    {
        private readonly IMvxViewPresenter _presenter;

        public MainPage(Page root, IMvxViewPresenter presenter)
            : base(root)
        {
            _presenter = presenter;
        }

        public bool HandleBackButtonEquivalent()
        {
            return OnBackButtonPressedInternal(false);
        }

        protected override bool OnBackButtonPressed()
        {
            return OnBackButtonPressedInternal(true);
        }

        private bool OnBackButtonPressedInternal(bool isHardwareButton)
        {
            if (CurrentPage?.BindingContext is IViewModelWithBackHandler mvvmViewToBeClosed && !mvvmViewToBeClosed.OnBackPressed())
                return false;

            if (Navigation.NavigationStack.Count <= 1)
            {
                _presenter.ChangePresentation(new MinimizeAppHint());
                return false;
            }

            // The stack has at least two pages here, so Count - 2 is the page revealed by the pop;
            // with three pages that is index 1.
            Page pageToCloseTo = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
            var viewModelToCloseToo = pageToCloseTo.BindingContext;
            
            if (CurrentPage?.BindingContext is IViewModelWithDirtyFlag mvvmDirtyView &&
                !mvvmDirtyView.CanINavigateToAndNotLoseInformation(viewModelToCloseToo))
            {
                Device.BeginInvokeOnMainThread(AskUserIfSheWantsToLeaveWithoutSave);
                // The pop happens later, inside the dialog callback. The hardware path returns
                // true so the platform treats the press as handled, while the software path
                // returns false.
                return isHardwareButton;
            }

            if (Navigation.NavigationStack.LastOrDefault()?.BindingContext is IResultNonBlockingViewModel blockingViewToBeClosed)
            {
                blockingViewToBeClosed.Unblock();
            }

            if (pageToCloseTo.BindingContext is IRefreshableViewModel refreshView)
                refreshView.RefreshAsync();

            return base.OnBackButtonPressed();
        }

        private async void AskUserIfSheWantsToLeaveWithoutSave()
        {
            bool userWantsToReallyLeave = await DisplayAlert("Achtung!", "Sind Sie sicher, dass Sie die Seite ohne Speichern verlassen möchten? Nicht gespeicherte Eingaben gehen dadurch verloren.", "Ja", "Nein");
            // Only the confirming choice reverts edits and unblocks the view model, then calls the
            // base pop directly, which skips the checks that would show this dialog again;
            // declining leaves the page open.
            if (userWantsToReallyLeave)
            {
                if (CurrentPage?.BindingContext is IViewModelWithDirtyFlag mvvmDirtyView)
                    mvvmDirtyView.RevertChanges();
                if (CurrentPage?.BindingContext is IResultNonBlockingViewModel blockingViewToBeClosed)
                    blockingViewToBeClosed.Unblock();

                base.OnBackButtonPressed();
            }
        }
    }
}
