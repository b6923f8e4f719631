/*
 * Code-behind for a page that opens a cell's number picker when that table cell is tapped.
 */
using CalmeTor.Forms.Controls;
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Tours
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinishTourPage : ContentPage
    {
        public FinishTourPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Zeigt den Picker an wenn auf die Zelle getippt wird
        /// </summary>
        private async void OnKilometerCellTapped(object sender, EventArgs e)
        {
            // Taps raised by anything other than a ViewCell end the handler without action.
            if (!(sender is ViewCell viewCell))
            {
                return;
            }

            // The cell's view must be a Grid holding a NumberPicker, since the cast and First()
            // throw otherwise.
            var grid = (Grid)viewCell.View;
            var picker = grid.Children.OfType<NumberPicker>().First();
            await picker.ShowPickerAsync();
        }
    }
}
