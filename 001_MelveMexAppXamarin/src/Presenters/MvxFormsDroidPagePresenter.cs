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
        private readonly List<ISubPresenter> _subPresenters = new List<ISubPresenter>();
        private readonly IMvxLog _log;

        public MvxFormsDroidPagePresenter(IMvxLogProvider logProvider)
        {
            _log = logProvider.GetLogFor(nameof(MvxFormsDroidPagePresenter));
        }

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

            var loader = Mvx.IoCProvider.Resolve<IMvxFormsPageLoader>();
            if (loader.GetPageType(request) == null)
            {
                _log.Warn($"Für {request.ViewModelType.Name} gibt es noch keine Seite.");
                return false;
            }

            await Device.InvokeOnMainThreadAsync(async () =>
            {
                var page = loader.LoadPage(request);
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
                if (MainPage?.CurrentPage?.BindingContext == viewModel)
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
                    return await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<PinInputViewModel>();
                case MinimizeAppHint _:
                    return CrossCurrentActivity.Current.Activity?.MoveTaskToBack(true) ?? false;
                default:
                    return false;
            }
        }

        private static bool IsLoginPage(Page page) => page?.BindingContext is PinInputViewModel || page?.BindingContext is PinResetViewModel;
    }
}
