using Xamarin.Forms;

using CalmeTor.Forms.Services;

namespace CalmeTor.Forms.Pages.Tours
{
	public partial class NewTourPage
    {
        public NewTourPage()
		{
			InitializeComponent();
            MvvmCross.Mvx.IoCProvider.Resolve<IToolbarService>().AddDefaultMenu(this, moveLast: true, currentTour: true, everyTours: true, history: true, report: true, groupsAndTools: true, settings: true);
        }
    }
}
