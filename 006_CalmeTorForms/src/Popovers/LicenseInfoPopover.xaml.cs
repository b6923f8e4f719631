/*
 * Code-behind for a popover whose layout is compiled from XAML; construction only loads that
 * markup.
 */
using CalmeTor.Core.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Popovers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicenseInfoPopover : Popover
    {
        public LicenseInfoPopover()
        {
            // Builds the XAML-declared elements; skipping this leaves the popover without content.
            InitializeComponent();
        }

    }
}
