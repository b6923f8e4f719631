/*
 * Builds a Xamarin.Forms page from its compiled XAML and hides the NavigationPage back button.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppStartSelectionPage : ContentPage
	{
		public AppStartSelectionPage()
		{
			InitializeComponent();
			NavigationPage.SetHasBackButton(this, false);
		}
	}
}
