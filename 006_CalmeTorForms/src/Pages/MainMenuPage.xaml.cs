/*
 * Shows the main menu with a navigation bar and no back button, and builds its toolbar through the
 * IoC-resolved toolbar service when constructed and whenever the view model asks.
 */
using CalmeTor.Core.ViewModels;
using CalmeTor.Forms.Services;
using MvvmCross;
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages
{
    public partial class MainMenuPage : ContentPage
    {
        public MainMenuPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetHasBackButton(this, false);

            RecreateToolbarMenu();
        }

        /// <summary>
        /// Each time the page appears, it gives the view model a callback that rebuilds the
        /// toolbar; BindingContext must already be a MainMenuViewModel here, or the cast throws.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            ((MainMenuViewModel)BindingContext).RefreshToolbarMenuCallback = RecreateToolbarMenu;
        }

        private void RecreateToolbarMenu() =>
            Mvx.IoCProvider.Resolve<IToolbarService>().AddDefaultMenu(this);
    }
}
