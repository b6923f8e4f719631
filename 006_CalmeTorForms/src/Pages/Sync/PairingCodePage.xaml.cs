/*
 * Builds the pairing code page from its XAML and adds the toolbar service's default menu with all
 * seven flags set.
 */
using CalmeTor.Forms.Services;
using MvvmCross;
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages.Sync
{
    public partial class PairingCodePage : ContentPage
    {
        public PairingCodePage()
        {
            InitializeComponent();
            Mvx.IoCProvider.Resolve<IToolbarService>().AddDefaultMenu(this, true, true, true, true, true, true, true);
        }
    }
}
