/*
 * A Xamarin.Forms page whose content is built from XAML markup on construction.
 */
using CalmeTor.Core.Resources;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace CalmeTor.Forms.Pages
{
    public partial class ReleaseNotesPage : ContentPage
    {
        public ReleaseNotesPage()
        {
            // Named XAML elements stay null until this call returns.
            InitializeComponent();
        }
    }
}
