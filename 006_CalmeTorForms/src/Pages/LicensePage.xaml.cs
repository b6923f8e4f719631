/*
 * Xamarin.Forms page code-behind tagged PresentedAsChild; the constructor just loads its
 * XAML-declared content.
 */
using CalmeTor.Forms.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages
{
    [PresentedAsChild]
    public partial class LicensePage : ContentPage
    {
        public LicensePage()
        {
            InitializeComponent();
        }
    }
}
