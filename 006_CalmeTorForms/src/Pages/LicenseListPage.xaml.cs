/*
 * Code-behind for a Xamarin.Forms page tagged PresentedAsMaster; the constructor only loads its
 * XAML-declared content.
 */
using CalmeTor.Core.Resources;
using CalmeTor.Forms.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages
{
    [PresentedAsMaster]
    public partial class LicenseListPage : ContentPage
    {
        public LicenseListPage()
        {
            InitializeComponent();
        }
    }
}
