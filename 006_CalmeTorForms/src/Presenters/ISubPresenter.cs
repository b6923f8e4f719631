/*
 * MvvmCross presenter that reports whether it can handle a given request or presentation hint.
 */
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace CalmeTor.Forms.Presenters
{
    public interface ISubPresenter : IMvxViewPresenter
    {
        bool CanShow(MvxViewModelRequest request);

        bool CanChangePresentation(MvxPresentationHint hint);
    }
}
