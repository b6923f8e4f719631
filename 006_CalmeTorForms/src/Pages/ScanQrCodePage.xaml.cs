/*
 * Sizes the scanner grid as a square each time the page appears, using the main page's current
 * size.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanQrCodePage : ContentPage
    {
        public ScanQrCodePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // https://stackoverflow.com/questions/48015891/how-do-you-set-a-square-aspect-ratio-for-an-xamarin-forms-grid-on-different-siz
            var width = Application.Current.MainPage.Width;
            // Fixed amounts come off the height before comparing. On a 400 by 900 page the height
            // becomes 590, so the width of 400 is kept.
            var height = Application.Current.MainPage.Height - 260 - 50;

            // use the smaller side value for our width/height
            if (width > height)
                width = height;

            // this sets the value for our grid
            ScannerGrid.WidthRequest = width;
            // Both requests get the same value so the grid stays square.
            ScannerGrid.HeightRequest = width;
        }
    }
}
