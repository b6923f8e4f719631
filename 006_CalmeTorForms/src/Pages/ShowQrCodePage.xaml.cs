/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using CalmeTor.Forms.Pages;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ShowQrCodePage : ContentPage
{
	public ShowQrCodePage ()
	{
		// Builds the XAML-declared controls; named elements are null before this call.
		InitializeComponent ();
    }
}
