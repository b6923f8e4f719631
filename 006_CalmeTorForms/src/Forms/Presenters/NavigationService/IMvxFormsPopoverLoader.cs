using CalmeTor.Forms.Popovers;
using MvvmCross.Platforms.XamarinForms.Presenters;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace CalmeTor.Forms.Presenters
{
    public interface IMvxFormsPopoverLoader
    {
        Popover LoadPopover(MvxViewModelRequest request);
    }
}
