/*
 * Shows a PIN entry page with no navigation bar or back button, and focuses PinInput whenever the
 * page appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinInputPage : ContentPage
    {
        public PinInputPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            // Appearing runs on every showing, unlike the constructor, so focus is set again each
            // time.
            this.Appearing += (sender, args) => {
                PinInput.Focus();
            };
        }
    }
}
