/*
 * Routes MvvmCross navigation requests onto Xamarin.Forms pages on the UI thread. A request goes
 * to the first registered sub-presenter that accepts it. Otherwise it goes to a popover when its
 * presentation values ask for one, or else to a page from the resolved page loader. The navigation
 * stack of MainPage is rebuilt around the PIN pages and pushed onto otherwise. Close pops the
 * popover or page whose binding context is the given view model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalmeTor.Core.Database;
using CalmeTor.Core.Presentation;
using CalmeTor.Core.ViewModels;
using CalmeTor.Forms;
using CalmeTor.Forms.Pages;
using CalmeTor.Forms.Presenters;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Plugin.CurrentActivity;
using Xamarin.Forms;

namespace CalmeTor.Droid.Presenters
{
    /// <summary>
    /// Shows view models as Forms pages in the app's <see cref="MainPage"/>. The PIN pages and the first page after
    /// them start a new navigation stack; sub-presenters take the requests they can show.
    /// </summary>
    public class MvxFormsDroidPagePresenter : IMvxAndroidViewPresenter
    {
        /// <summary>
        /// Asked in registration order; the first one that accepts a request or hint handles it
        /// alone.
        /// </summary>
        private readonly List<ISubPresenter> _subPresenters = new List<ISubPresenter>();
        private readonly IMvxFormsPopoverLoader _popoverLoader = new DroidPopoverLoader();
        private readonly IMvxLog _log;

        public MvxFormsDroidPagePresenter(IMvxLogProvider logProvider)
        {
            _log = logProvider.GetLogFor(nameof(MvxFormsDroidPagePresenter));
        }

        /// <summary>
        /// Must be set before the first page is shown, because the first MainPage is assigned to
        /// it.
        /// </summary>
        public MvxFormsApp MvxFormsApp { get; set; }

        public MainPage MainPage { get; private set; }

        public void RegisterSubPresenter(ISubPresenter presenter) => _subPresenters.Add(presenter);

        public async Task<bool> Show(MvxViewModelRequest request)
        {
            var subPresenter = _subPresenters.FirstOrDefault(p => p.CanShow(request));
            if (subPresenter != null)
            {
                return await subPresenter.Show(request);
            }

            // Only the exact value popover selects this path; any other mode falls through to
            // pages.
            if (request.PresentationValues.TryGetValue("mode", out var mode) && mode == "popover")
            {
                return await ShowPopover(request);
            }

            var loader = Mvx.IoCProvider.Resolve<IMvxFormsPageLoader>();
            // Checked before the main-thread work, so a view model without a page only logs a
            // warning and returns false.
            if (loader.GetPageType(request) == null)
            {
                _log.Warn($"Für {request.ViewModelType.Name} gibt es noch keine Seite.");
                return false;
            }

            await Device.InvokeOnMainThreadAsync(async () =>
            {
                var page = loader.LoadPage(request);
                // A new root is made when nothing is shown yet, when the new page is a PIN page,
                // or when a PIN page is on top. The old stack is then replaced, so going back
                // can't lead from the app into the PIN pages or from them into the app.
                if (MainPage == null || IsLoginPage(page) || IsLoginPage(MainPage.CurrentPage))
                {
                    MainPage = new MainPage(page, this);
                    MvxFormsApp.MainPage = MainPage;
                }
                else
                {
                    await MainPage.PushAsync(page);
                }
            });
            return true;
        }

        public async Task<bool> Close(IMvxViewModel viewModel)
        {
            var closed = false;
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                // A popover sits on top as a modal PopoverPage, so it is checked first and popped
                // from the modal stack. A view model that is on top in neither way stays open and
                // false is returned.
                if ((MainPage?.CurrentPage as PopoverPage)?.Popover?.BindingContext == viewModel)
                {
                    closed = await MainPage.PopModalAsync() != null;
                }
                else if (MainPage?.CurrentPage?.BindingContext == viewModel)
                {
                    closed = await MainPage.PopAsync() != null;
                }
            });
            return closed;
        }

        public async Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            var subPresenter = _subPresenters.FirstOrDefault(p => p.CanChangePresentation(hint));
            if (subPresenter != null)
            {
                return await subPresenter.ChangePresentation(hint);
            }

            switch (hint)
            {
                case LogoutHint _:
                    DatabaseContext.Logout();
                    // With the PIN cleared, the next connection needs a login, and the PIN input
                    // page becomes a new root through the login rule in Show.
                    return await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<PinInputViewModel>();
                case MinimizeAppHint _:
                    // Without a current activity nothing moves and false is returned.
                    return CrossCurrentActivity.Current.Activity?.MoveTaskToBack(true) ?? false;
                default:
                    return false;
            }
        }

        /// <summary>A popover view model shows in a <see cref="PopoverPage"/> above the current page.</summary>
        private async Task<bool> ShowPopover(MvxViewModelRequest request)
        {
            var shown = false;
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                var popover = _popoverLoader.LoadPopover(request);
                if (popover != null)
                {
                    // Pushes onto MainPage, so a page must have been shown before any popover.
                    await MainPage.PushModalAsync(new PopoverPage { Popover = popover });
                    shown = true;
                }
            });
            if (!shown)
            {
                _log.Warn($"Für {request.ViewModelType.Name} gibt es noch kein Popover.");
            }
            return shown;
        }

        private static bool IsLoginPage(Page page) => page?.BindingContext is PinInputViewModel || page?.BindingContext is PinResetViewModel;
    }
}
