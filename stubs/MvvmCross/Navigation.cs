// Stand-in for MvvmCross' navigation service and presenters: creates the view model, prepares it,
// hands the request to the presenter, initialises it and waits for its result.
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters
{
    public abstract class MvxPresentationHint
    {
    }

    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
        Task<bool> Close(IMvxViewModel viewModel);
    }
}

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task<bool> Navigate(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
        Task<bool> Navigate(IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
        Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default) where TViewModel : IMvxViewModel;
        Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default) where TViewModel : IMvxViewModel<TParameter>;
        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default) where TViewModel : IMvxViewModel<TParameter, TResult>;
        Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default);
        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default);
        Task<bool> ChangePresentation(MvxPresentationHint hint, CancellationToken cancellationToken = default);
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        private IMvxViewPresenter Presenter => Mvx.IoCProvider.Resolve<IMvxViewPresenter>();

        public Task<bool> Navigate(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            => Show((IMvxViewModel)Mvx.IoCProvider.IoCConstruct(viewModelType), presentationBundle, vm => vm.Prepare());

        public Task<bool> Navigate(IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            => Show(viewModel, presentationBundle, vm => vm.Prepare());

        public Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default) where TViewModel : IMvxViewModel
            => Navigate(typeof(TViewModel), presentationBundle, cancellationToken);

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
            => Show(Mvx.IoCProvider.IoCConstruct(typeof(TViewModel)) as IMvxViewModel, presentationBundle, vm => ((TViewModel)vm).Prepare(param));

        public async Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            var viewModel = (TViewModel)Mvx.IoCProvider.IoCConstruct(typeof(TViewModel));
            viewModel.CloseCompletionSource = new TaskCompletionSource<object>();
            // When the token is cancelled, this stub only ends the wait with the default result
            // and leaves the view model shown, whereas MvvmCross closes the view model.
            using (cancellationToken.Register(() => viewModel.CloseCompletionSource.TrySetCanceled()))
            {
                await Show(viewModel, presentationBundle, vm => viewModel.Prepare(param));
                try
                {
                    return (TResult)await viewModel.CloseCompletionSource.Task;
                }
                catch (OperationCanceledException)
                {
                    return default;
                }
            }
        }

        public Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default) => Presenter.Close(viewModel);

        public async Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default)
        {
            var closed = await Presenter.Close(viewModel);
            viewModel.CloseCompletionSource?.TrySetResult(result);
            return closed;
        }

        public Task<bool> ChangePresentation(MvxPresentationHint hint, CancellationToken cancellationToken = default) => Presenter.ChangePresentation(hint);

        private async Task<bool> Show(IMvxViewModel viewModel, IMvxBundle presentationBundle, Action<IMvxViewModel> prepare)
        {
            prepare(viewModel);
            var shown = await Presenter.Show(new MvxViewModelInstanceRequest(viewModel, presentationBundle));
            // MvvmCross starts Initialize while loading the view model, before the presenter shows
            // it, and does not wait for it; this stub calls Initialize only after Show returns and
            // awaits it.
            await viewModel.Initialize();
            return shown;
        }
    }
}
