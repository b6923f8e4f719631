/*
 * Contract for building a Popover from an MvvmCross view model request.
 */
using CalmeTor.Forms.Popovers;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace CalmeTor.Forms.Presenters
{
    public interface IMvxFormsPopoverLoader
    {
        Popover LoadPopover(MvxViewModelRequest request);
    }
}
