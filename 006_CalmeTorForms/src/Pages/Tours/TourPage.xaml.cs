/*
 * Builds the tour page with the default toolbar menu; as a [PresentedAsChild] page, a tablet can
 * show it in an open master-child page.
 */
using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Services;
using MvvmCross;
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages.Tours
{
    [PresentedAsChild]
    public partial class TourPage : ContentPage
    {
        public TourPage()
        {
            InitializeComponent();
            Mvx.IoCProvider.Resolve<IToolbarService>().AddDefaultMenu(this, true, true, true, true, true, true, true);
        }
    }
}
