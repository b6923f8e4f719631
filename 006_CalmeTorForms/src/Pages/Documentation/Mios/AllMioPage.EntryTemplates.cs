using CalmeTor.Forms.Controls;
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages.Documentation.Mios
{
    public partial class AllMioPage : ContentPage
    {
        private static DataTemplate CreateHeadTemplate()
        {
            return new DataTemplate(() =>
            {
                var labelHeadCell = new LabelHeadCell();
                labelHeadCell.SetBinding(LabelHeadCell.TitleProperty, "MioPropertyNameGerman");
                return labelHeadCell;
            });
        }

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

        private static DataTemplate CreateNumericTemplate()
        {
            return new DataTemplate(() =>
            {
                var customizableEntryCell1 = new CustomizableEntryCell();
                customizableEntryCell1.SetValue(CustomizableEntryCell.KeyboardProperty, Keyboard.Numeric);
                customizableEntryCell1.SetValue(CustomizableEntryCell.StackLayoutOrientationProperty, StackOrientation.Vertical);
                customizableEntryCell1.SetBinding(CustomizableEntryCell.LastValueProperty, "LastValue");
                customizableEntryCell1.SetBinding(CustomizableEntryCell.LabelProperty, "MioPropertyNameGerman");
                customizableEntryCell1.SetBinding(CustomizableEntryCell.TextProperty, "Value");
                customizableEntryCell1.SetBinding(CustomizableEntryCell.InfoButtonCommandProperty, "ShowInfoCommand");
                customizableEntryCell1.SetBinding(CustomizableEntryCell.HistoryButtonCommandProperty, "ShowHistoryCommand");
                return customizableEntryCell1;
            });
        }

        private static DataTemplate CreateTelephoneTemplate()
        {
            return new DataTemplate(() =>
            {
                var customizableEntryCell2 = new CustomizableEntryCell();
                customizableEntryCell2.SetValue(CustomizableEntryCell.KeyboardProperty, Keyboard.Telephone);
                customizableEntryCell2.SetValue(CustomizableEntryCell.StackLayoutOrientationProperty, StackOrientation.Vertical);
                customizableEntryCell2.SetBinding(CustomizableEntryCell.LastValueProperty, "LastValue");
                customizableEntryCell2.SetBinding(CustomizableEntryCell.LabelProperty, "MioPropertyNameGerman");
                customizableEntryCell2.SetBinding(CustomizableEntryCell.TextProperty, "Value");
                customizableEntryCell2.SetBinding(CustomizableEntryCell.InfoButtonCommandProperty, "ShowInfoCommand");
                customizableEntryCell2.SetBinding(CustomizableEntryCell.HistoryButtonCommandProperty, "ShowHistoryCommand");
                return customizableEntryCell2;
            });
        }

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
