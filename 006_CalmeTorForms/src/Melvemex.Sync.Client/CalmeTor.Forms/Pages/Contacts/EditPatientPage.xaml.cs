using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Contacts
{
	[CalmeTor.Forms.Attributes.PresentedAsChild()]
	
	public partial class EditPatientPage : ContentPage
	{
		public EditPatientPage()
		{
			InitializeComponent();
		}

	}
}
