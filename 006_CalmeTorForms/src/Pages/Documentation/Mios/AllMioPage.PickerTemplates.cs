/*
 * Builds the row templates for this page's lists. Each property returns a new DataTemplate on
 * every read, and each template's factory creates one control per row and binds it by property
 * name to that row's item, so the item must expose those names for the bindings to resolve. The
 * date, time and button templates wrap their control in a ViewCell, while the picker template
 * returns its control directly.
 */
using Xamarin.Forms;
using CalmeTor.Forms.Controls;

namespace CalmeTor.Forms.Pages.Documentation.Mios
{
    public partial class AllMioPage : ContentPage
    {
        /// <summary>
        /// Binds more than the time template does: besides title, value and the info and history
        /// commands, it also binds the last value, a default date suggestion, a calculated flag and
        /// a note.
        /// </summary>
        private DataTemplate DatePickerWithInfoTemplate => new DataTemplate(() =>
        {
            var datePicker = new TitledNullableDatePicker { Margin = new Thickness(15, 12) };
            datePicker.SetBinding(TitledNullableDatePicker.TitleProperty, new Binding("MioPropertyNameGerman"));
            datePicker.SetBinding(TitledNullableDatePicker.LastValueProperty, new Binding("LastValue"));
            datePicker.SetBinding(TitledNullableDatePicker.DateProperty, new Binding("DateVal"));
            datePicker.SetBinding(TitledNullableDatePicker.InfoButtonCommandProperty, new Binding("ShowInfoCommand"));
            datePicker.SetBinding(TitledNullableDatePicker.HistoryButtonCommandProperty, new Binding("ShowHistoryCommand"));
            datePicker.SetBinding(TitledNullableDatePicker.DefaultDateProperty, new Binding("DefaultSuggestion"));
            datePicker.SetBinding(TitledNullableDatePicker.IsCalculatedProperty, new Binding("IsCalculated"));
            datePicker.SetBinding(TitledNullableDatePicker.NoteProperty, new Binding("NoteInfo"));
            return new ViewCell { View = datePicker };
        });

        private DataTemplate TimePickerWithInfoTemplate => new DataTemplate(() =>
        {
            var timePicker = new TitledNullableTimePicker { Margin = new Thickness(15, 12) };
            timePicker.SetBinding(TitledNullableTimePicker.TitleProperty, new Binding("MioPropertyNameGerman"));
            timePicker.SetBinding(TitledNullableTimePicker.TimeSpanProperty, new Binding("TimeVal"));
            timePicker.SetBinding(TitledNullableTimePicker.InfoButtonCommandProperty, new Binding("ShowInfoCommand"));
            timePicker.SetBinding(TitledNullableTimePicker.HistoryButtonCommandProperty, new Binding("ShowHistoryCommand"));
            return new ViewCell { View = timePicker };
        });

        private DataTemplate ButtonWithDataIcon => new DataTemplate(() =>
        {
            var button = new Button
            {
                Style = (Style)(Resources.TryGetValue("LargeButton", out object largeButtonStyle)
                    ? largeButtonStyle
                    : Application.Current.Resources["LargeButton"]),
                Margin = new Thickness(15, 12)
            };
            // The command comes from the enclosing view model, not from the row item. The binding
            // walks up to the first ancestor whose binding context is a BaseViewModel and uses
            // that context's OpenCommand.
            button.SetBinding(Button.CommandProperty, new Binding("OpenCommand", source: new RelativeBindingSource(
                RelativeBindingSourceMode.FindAncestorBindingContext,
                typeof(CalmeTor.Core.ViewModels.Documentation.Mios.BaseViewModel))));
            // "." passes the row item itself, so OpenCommand receives the row whose button was
            // pressed.
            button.SetBinding(Button.CommandParameterProperty, new Binding("."));
            // Shows "Kind" when the bound name is null.
            button.SetBinding(Button.TextProperty, new Binding("MioTile.Name") { TargetNullValue = "Kind" });
            return new ViewCell { View = button };
        });

        private DataTemplate PickerCellToUseDataTemplate => new DataTemplate(() =>
        {
            var pickerCell = new CalmeTor.Forms.Controls.PickerCell()
            {
                StackLayoutOrientation = StackOrientation.Vertical
            };
            // Selections supplies the choices and Selection holds the chosen one. The German
            // property name serves as both the cell's label and the picker's title.
            pickerCell.SetBinding(CalmeTor.Forms.Controls.PickerCell.ItemsSourceProperty, new Binding("Selections"));
            pickerCell.SetBinding(CalmeTor.Forms.Controls.PickerCell.SelectedItemProperty, new Binding("Selection"));
            pickerCell.SetBinding(CalmeTor.Forms.Controls.PickerCell.LastValueProperty, new Binding("LastValue"));
            pickerCell.SetBinding(CalmeTor.Forms.Controls.PickerCell.TextProperty, new Binding("MioPropertyNameGerman"));
            pickerCell.SetBinding(CalmeTor.Forms.Controls.PickerCell.PickerTitleProperty, new Binding("MioPropertyNameGerman"));
            pickerCell.SetBinding(CalmeTor.Forms.Controls.PickerCell.InfoButtonCommandProperty, new Binding("ShowInfoCommand"));
            pickerCell.SetBinding(CalmeTor.Forms.Controls.PickerCell.HistoryButtonCommandProperty, new Binding("ShowHistoryCommand"));
            return pickerCell;
        });
    }
}
