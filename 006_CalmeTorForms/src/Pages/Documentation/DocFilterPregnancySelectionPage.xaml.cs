/*
 * Code-behind for a XAML-compiled page; it only loads its markup and adds no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Documentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	[CalmeTor.Forms.Attributes.PresentedAsChild]
    public partial class DocFilterPregnancySelectionPage : ContentPage
	{
		public DocFilterPregnancySelectionPage()
		{
			// Builds the controls declared in the paired XAML, so none exist until this call has
			// run.
			InitializeComponent();
		}
	}
}
