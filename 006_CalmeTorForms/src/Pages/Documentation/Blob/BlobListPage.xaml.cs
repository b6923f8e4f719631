/*
 * Xamarin.Forms content page whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Documentation.Blob
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BlobListPage : ContentPage
	{
		public BlobListPage()
		{
			// Builds the controls declared in the page's XAML.
			InitializeComponent();
		}
	}
}
