/*
 * Decides for MvvmCross whether a requested page goes into a master-child layout on tablets, and
 * places it there. Show relies on CanShow having accepted the request first, because CanShow
 * accepts a child page only while the app's NavigationPage shows a MasterChildPage. Close pops
 * only the top child view, and only when its view model matches.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Pages;
using MvvmCross;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace CalmeTor.Forms.Presenters
{
    /// <summary>
    /// On tablets, shows pages marked [PresentedAsMaster] in the left column of a <see cref="MasterChildPage"/>
    /// and pages marked [PresentedAsChild] in its right column; on phones they are ordinary pages.
    /// </summary>
    public class MasterChildPresenter : ISubPresenter
    {
        private readonly MvxFormsApp _app;

        public MasterChildPresenter(MvxFormsApp app)
        {
            _app = app;
        }

        public bool CanShow(MvxViewModelRequest request)
        {
            var pageType = Mvx.IoCProvider.Resolve<IMvxFormsPageLoader>().GetPageType(request);
            // Example: on a tablet whose top page is not a MasterChildPage, a [PresentedAsChild]
            // request returns false and is left to other presenters.
            return Device.Idiom == TargetIdiom.Tablet && pageType != null
                   && (pageType.GetCustomAttribute<PresentedAsMasterAttribute>() != null
                       || pageType.GetCustomAttribute<PresentedAsChildAttribute>() != null && CurrentMasterChildPage != null);
        }

        public bool CanChangePresentation(MvxPresentationHint hint) => false;

        public async Task<bool> Show(MvxViewModelRequest request)
        {
            var page = (ContentPage)Mvx.IoCProvider.Resolve<IMvxFormsPageLoader>().LoadPage(request);
            var view = page.Content;
            // The content is taken off its page, which is then dropped, so it gets the page's
            // binding context directly instead of inheriting it.
            page.Content = null;
            view.BindingContext = page.BindingContext;
            if (page.GetType().GetCustomAttribute<PresentedAsMasterAttribute>() != null)
            {
                var masterChildPage = new MasterChildPage { Title = page.Title, MasterView = view };
                await ((NavigationPage)_app.MainPage).PushAsync(masterChildPage);
            }
            else
            {
                await CurrentMasterChildPage.ChildNavigation.PushAsync(view);
            }
            return true;
        }

        public Task<bool> ChangePresentation(MvxPresentationHint hint) => Task.FromResult(false);

        public async Task<bool> Close(IMvxViewModel viewModel)
        {
            var navigation = CurrentMasterChildPage?.ChildNavigation;
            // Also false when there is no MasterChildPage or its child stack is empty.
            if (navigation?.NavigationStack.LastOrDefault()?.BindingContext != viewModel)
            {
                return false;
            }
            await navigation.PopAsync();
            return true;
        }

        /// <summary>
        /// Null when MainPage is not a NavigationPage or its top page is not a MasterChildPage.
        /// </summary>
        private MasterChildPage CurrentMasterChildPage => (_app.MainPage as NavigationPage)?.CurrentPage as MasterChildPage;
    }
}
