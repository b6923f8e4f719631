/*
 * Builds a page that, after loading its XAML, adds the default toolbar menu to itself through a
 * service from the MvvmCross container.
 */
using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Services;
using MvvmCross;
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages.Tours
{
    [PresentedAsChild]
    public partial class SelectMedicineTypeCategoryPage : ContentPage
    {
        public SelectMedicineTypeCategoryPage()
        {
            InitializeComponent();

            // The service is resolved during construction, so it must already be registered before
            // this page is created.
            Mvx.IoCProvider.Resolve<IToolbarService>()
                .AddDefaultMenu(this, true, true, true, true, true, true, true);
        }
    }
}
