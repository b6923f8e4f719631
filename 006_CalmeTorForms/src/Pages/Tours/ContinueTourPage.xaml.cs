/*
 * Builds a compiled-XAML page, then attaches the default toolbar menu through a service resolved
 * from the MvvmCross container.
 */
using CalmeTor.Forms.Services;
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Tours
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContinueTourPage : ContentPage
    {
        public ContinueTourPage()
        {
            InitializeComponent();
            
            // Runs after InitializeComponent, and all seven boolean options are passed as true.
            Mvx.IoCProvider.Resolve<IToolbarService>().AddDefaultMenu(this, true, true, true, true, true, true, true);
        }
    }
}
