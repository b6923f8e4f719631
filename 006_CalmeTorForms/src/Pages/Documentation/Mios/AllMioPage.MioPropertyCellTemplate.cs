/*
 * Builds the row template for the page's property list, creating one TextFormatedCell per
 * displayed item with a fixed numeric keyboard and vertical layout. Every other cell property,
 * including its three button commands, is bound to a member of that item.
 */
using CalmeTor.Forms.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Documentation.Mios
{
    public partial class AllMioPage : ContentPage
    {
        private static DataTemplate CreateMioPropertyCellTemplate()
        {
            // The lambda runs whenever the list needs a new cell, so each cell gets its own
            // bindings instead of sharing one instance.
            return new DataTemplate(() =>
            {
                var cell = new TextFormatedCell();
                // SetValue gives every cell the same value here, regardless of its item.
                cell.SetValue(TextFormatedCell.KeyboardProperty, Keyboard.Numeric);
                cell.SetValue(TextFormatedCell.StackLayoutOrientationProperty, StackOrientation.Vertical);
                // Paths resolve against the cell's BindingContext item; a path matching no member
                // leaves the property at its default without throwing.
                cell.SetBinding(TextFormatedCell.LastValueProperty, "LastValue");
                cell.SetBinding(TextFormatedCell.LabelProperty, "MioPropertyNameGerman");
                cell.SetBinding(TextFormatedCell.TextProperty, "Value");
                cell.SetBinding(TextFormatedCell.NoteProperty, "NoteInfo");
                cell.SetBinding(TextFormatedCell.IsCalculatedProperty, "IsCalculated");
                cell.SetBinding(TextFormatedCell.ScaleProperty, "Scale");
                cell.SetBinding(TextFormatedCell.SeperatorProperty, "Seperator");
                cell.SetBinding(TextFormatedCell.LenghtOfFirstpartProperty, "LenghtOfFirstpart");
                cell.SetBinding(TextFormatedCell.LenghtOfSecondpartProperty, "LenghtOfSecondpart");
                cell.SetBinding(TextFormatedCell.FirstColumnProperty, "WidthOfFirstPart");
                cell.SetBinding(TextFormatedCell.SecondColumnProperty, "WidthofSecondPart");
                cell.SetBinding(TextFormatedCell.DisplayValueProperty, "DisplayValue");
                // Commands come from the item, so each row's buttons act on that row's own item.
                cell.SetBinding(TextFormatedCell.InfoButtonCommandProperty, "ShowInfoCommand");
                cell.SetBinding(TextFormatedCell.HistoryButtonCommandProperty, "ShowHistoryCommand");
                cell.SetBinding(TextFormatedCell.StatisticsButtonCommandProperty, "ShowStatisticsCommand");
                return cell;
            });
        }
    }
}
