/*
 * Code-behind for a content page with compiled XAML; its constructor only loads the view declared
 * in markup.
 */
using Microcharts.Forms;
using SkiaSharp;
using Microcharts;
using CalmeTor.Core.Documentation.DataCharts.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Documentation.DataCharts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeightChartPage : ContentPage
    {
        public HeightChartPage()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
