/*
 * Adds a language-choice section to the settings table the first time the page appears, but only
 * when the resolved localisation service reports that a choice is available. The picker and
 * section title bind by property path, so their values come from whatever binding context the page
 * holds.
 */
using CalmeTor.Core.Services;
using CalmeTor.Core.ViewModels;
using CalmeTor.Forms.Controls;
using MvvmCross;
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages;

public partial class SettingsPage : ContentPage
{
    private bool _languageChoiceTabAdded;

    public SettingsPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // OnAppearing runs again each time the page reappears, so this flag keeps the section from
        // being inserted twice.
        if (!_languageChoiceTabAdded)
        {
            AddLanguageChoiceTab();
            _languageChoiceTabAdded = true;
        }
    }

    private void AddLanguageChoiceTab()
    {
        var localisationService = Mvx.IoCProvider!.Resolve<ILocalisationService>();
        if (localisationService.IsLanguageChoiceAvailable)
        {
            var pickerCell = new PickerCell();
            pickerCell.SetBinding(PickerCell.ItemsSourceProperty, $"{nameof(SettingsViewModel.Languages)}");
            pickerCell.SetBinding(PickerCell.SelectedItemProperty, $"{nameof(SettingsViewModel.SelectedLanguage)}");

            var localeTableSection = new TableSection
            {
                pickerCell
            };
            localeTableSection.SetBinding(TableSectionBase.TitleProperty, $"{nameof(SettingsViewModel.LabelLanguage)}");
            // Index 1 places the section second, so Root must already hold at least one section.
            SettingsTableView.Root.Insert(1, localeTableSection);
        }
    }
}
