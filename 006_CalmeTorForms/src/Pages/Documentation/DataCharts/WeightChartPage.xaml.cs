/*
 * Code-behind for a weight chart page that reacts to three radio buttons. Each handler ignores
 * unchecked events, stores the chosen gender in the static SelectedGender on
 * DataChartViewModelBase, then asks the bound view model to rebuild its chart data for that
 * gender.
 */
using CalmeTor.Core.Util;
using CalmeTor.Core.ViewModels.Documentation.DataChart;
using CalmeTor.Forms.Converters;
using Microcharts.Forms;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalmeTor.Core.ViewModels.BaseClasses;

namespace CalmeTor.Forms.Pages.Documentation.DataCharts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeightChartPage : ContentPage
    {
        public WeightChartPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read from BindingContext on every access, so it is null until the context is set or if
        /// it is another type.
        /// </summary>
        private WeightChartViewModel ViewModel
        {
            get { return this.BindingContext as WeightChartViewModel; }

        }

        private void Radioweight_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var radio = sender as RadioButton;
            // CheckedChanged fires for the button losing the check as well as the one gaining it,
            // so returning here means one switch causes one rebuild, not two.
            if (radio == null || radio.IsChecked == false) { return; }
            // The static selection is set even when ViewModel is null, because the call below uses
            // ?.
            DataChartViewModelBase.SelectedGender = DataChartViewModelBase.Gender.Undifined;
            ViewModel?.PrepareDiagramInfo(DataChartViewModelBase.Gender.Undifined);
        }

        private void Radiofemale_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var radio = sender as RadioButton;
            if (radio == null || radio.IsChecked == false) { return; }
            DataChartViewModelBase.SelectedGender = DataChartViewModelBase.Gender.FeMale;
            ViewModel?.PrepareDiagramInfo(DataChartViewModelBase.Gender.FeMale);
        }

        private void Radiomale_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var radio = sender as RadioButton;
            if (radio == null || radio.IsChecked == false) { return; }
            DataChartViewModelBase.SelectedGender = DataChartViewModelBase.Gender.Male;
            ViewModel?.PrepareDiagramInfo(DataChartViewModelBase.Gender.Male);
        }

    }
}
