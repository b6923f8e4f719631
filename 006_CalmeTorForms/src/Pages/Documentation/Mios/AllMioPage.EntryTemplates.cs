/*
 * Builds the DataTemplates that turn each entry of the page's property list into a row: a heading,
 * a single-line, multi-line, numeric or telephone text field, or a switch. Every factory returns a
 * template whose lambda creates a fresh cell each time the template is realized, so no cell is
 * shared between rows. SetValue fixes the look of every row alike. SetBinding string paths such as
 * MioPropertyNameGerman, Value, LastValue and the two commands resolve against the item that
 * becomes the cell's BindingContext. A path the item type lacks does not throw; that cell property
 * just keeps its default.
 */
using CalmeTor.Forms.Controls;
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages.Documentation.Mios
{
    public partial class AllMioPage : ContentPage
    {
        /// <summary>
        /// Heading rows bind only the title, so the item needs nothing but MioPropertyNameGerman:
        /// no value, commands or history.
        /// </summary>
        private static DataTemplate CreateHeadTemplate()
        {
            return new DataTemplate(() =>
            {
                var labelHeadCell = new LabelHeadCell();
                labelHeadCell.SetBinding(LabelHeadCell.TitleProperty, "MioPropertyNameGerman");
                return labelHeadCell;
            });
        }

        /// <summary>
        /// Vertical orientation stacks the label above the field. Value carries the edited text,
        /// and LastValue and SuggestionList are bound alongside it as further inputs to the same
        /// cell.
        /// </summary>
        private static DataTemplate CreateTextTemplate()
        {
            return new DataTemplate(() =>
            {
                var customizableEntryCell = new CustomizableEntryCell();
                customizableEntryCell.SetValue(CustomizableEntryCell.StackLayoutOrientationProperty, StackOrientation.Vertical);
                customizableEntryCell.SetBinding(CustomizableEntryCell.LastValueProperty, "LastValue");
                customizableEntryCell.SetBinding(CustomizableEntryCell.LabelProperty, "MioPropertyNameGerman");
                customizableEntryCell.SetBinding(CustomizableEntryCell.TextProperty, "Value");
                customizableEntryCell.SetBinding(CustomizableEntryCell.InfoButtonCommandProperty, "ShowInfoCommand");
                customizableEntryCell.SetBinding(CustomizableEntryCell.HistoryButtonCommandProperty, "ShowHistoryCommand");
                customizableEntryCell.SetBinding(CustomizableEntryCell.SuggestionListProperty, "SuggestionList");
                return customizableEntryCell;
            });
        }

        /// <summary>
        /// AutoSize with TextChanges lets the row's height follow the text as lines are typed or
        /// removed. The bound paths match the single-line text template.
        /// </summary>
        private static DataTemplate CreateMultilineTemplate()
        {
            return new DataTemplate(() =>
            {
                var editorCell = new EditorCell();
                editorCell.SetValue(EditorCell.AutoSizeProperty, EditorAutoSizeOption.TextChanges);
                editorCell.SetBinding(EditorCell.LabelProperty, "MioPropertyNameGerman");
                editorCell.SetBinding(EditorCell.TextProperty, "Value");
                editorCell.SetBinding(EditorCell.LastValueProperty, "LastValue");
                editorCell.SetBinding(EditorCell.InfoButtonCommandProperty, "ShowInfoCommand");
                editorCell.SetBinding(EditorCell.HistoryButtonCommandProperty, "ShowHistoryCommand");
                editorCell.SetBinding(EditorCell.SuggestionListProperty, "SuggestionList");
                return editorCell;
            });
        }

        /// <summary>
        /// Same bindings as the text template except SuggestionList, which stays unbound here.
        /// Keyboard.Numeric only picks the on-screen keyboard; Value is still bound as text.
        /// </summary>
        private static DataTemplate CreateNumericTemplate()
        {
            return new DataTemplate(() =>
            {
                var numericEntryCell = new CustomizableEntryCell();
                numericEntryCell.SetValue(CustomizableEntryCell.KeyboardProperty, Keyboard.Numeric);
                numericEntryCell.SetValue(CustomizableEntryCell.StackLayoutOrientationProperty, StackOrientation.Vertical);
                numericEntryCell.SetBinding(CustomizableEntryCell.LastValueProperty, "LastValue");
                numericEntryCell.SetBinding(CustomizableEntryCell.LabelProperty, "MioPropertyNameGerman");
                numericEntryCell.SetBinding(CustomizableEntryCell.TextProperty, "Value");
                numericEntryCell.SetBinding(CustomizableEntryCell.InfoButtonCommandProperty, "ShowInfoCommand");
                numericEntryCell.SetBinding(CustomizableEntryCell.HistoryButtonCommandProperty, "ShowHistoryCommand");
                return numericEntryCell;
            });
        }

        /// <summary>
        /// Identical to the numeric template apart from Keyboard.Telephone. SuggestionList is
        /// likewise left unbound.
        /// </summary>
        private static DataTemplate CreateTelephoneTemplate()
        {
            return new DataTemplate(() =>
            {
                var telephoneEntryCell = new CustomizableEntryCell();
                telephoneEntryCell.SetValue(CustomizableEntryCell.KeyboardProperty, Keyboard.Telephone);
                telephoneEntryCell.SetValue(CustomizableEntryCell.StackLayoutOrientationProperty, StackOrientation.Vertical);
                telephoneEntryCell.SetBinding(CustomizableEntryCell.LastValueProperty, "LastValue");
                telephoneEntryCell.SetBinding(CustomizableEntryCell.LabelProperty, "MioPropertyNameGerman");
                telephoneEntryCell.SetBinding(CustomizableEntryCell.TextProperty, "Value");
                telephoneEntryCell.SetBinding(CustomizableEntryCell.InfoButtonCommandProperty, "ShowInfoCommand");
                telephoneEntryCell.SetBinding(CustomizableEntryCell.HistoryButtonCommandProperty, "ShowHistoryCommand");
                return telephoneEntryCell;
            });
        }

        /// <summary>
        /// Switch rows bind IsToggled to BoolVal instead of Value, so the item must expose its
        /// boolean under that name. LastValue and SuggestionList are not bound, while the info and
        /// history commands are.
        /// </summary>
        private static DataTemplate CreateSwitchTemplate()
        {
            return new DataTemplate(() =>
            {
                var titledSwitchCell = new TitledSwitchCell();
                titledSwitchCell.SetBinding(TitledSwitchCell.TextProperty, "MioPropertyNameGerman");
                titledSwitchCell.SetBinding(TitledSwitchCell.IsToggledProperty, "BoolVal");
                titledSwitchCell.SetBinding(TitledSwitchCell.InfoButtonCommandProperty, "ShowInfoCommand");
                titledSwitchCell.SetBinding(TitledSwitchCell.HistoryButtonCommandProperty, "ShowHistoryCommand");
                return titledSwitchCell;
            });
        }
    }
}
