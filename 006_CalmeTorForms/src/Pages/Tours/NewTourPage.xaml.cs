/*
 * Loads the tour page's XAML layout, then asks the shared toolbar service to add its default menu.
 */
using Xamarin.Forms;

using CalmeTor.Forms.Services;

namespace CalmeTor.Forms.Pages.Tours
{
	public partial class NewTourPage
    {
        public NewTourPage()
		{
			InitializeComponent();
            // Runs after InitializeComponent, so the toolbar service gets the page with its XAML
            // already loaded.
            MvvmCross.Mvx.IoCProvider.Resolve<IToolbarService>().AddDefaultMenu(this, true, true, true, true, true, true, true);
        }
    }
}
