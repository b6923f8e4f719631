/*
 * Shows a PIN reset page that keeps its navigation bar and focuses PinInput each time it appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinResetPage : ContentPage
    {
        public PinResetPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);

            // Setting focus here rather than in the constructor makes it repeat on every showing.
            this.Appearing += (sender, args) => {
                PinInput.Focus();
            };
        }
    }
}
