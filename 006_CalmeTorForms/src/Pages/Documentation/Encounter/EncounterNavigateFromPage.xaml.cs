/*
 * Builds a page that, on construction, registers two toolbar menu items through the
 * IToolbarService resolved from the MvvmCross container; choosing an item runs the matching print
 * command of the bound EncounterNavigateFromViewModel.
 */
namespace CalmeTor.Forms.Pages.Documentation.Encounter;

using CalmeTor.Core.ViewModels.Documentation;
using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Services;

using MvvmCross;

using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MenuItem = Services.MenuItem;

[PresentedAsChild]
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class EncounterNavigateFromPage
{
    public EncounterNavigateFromPage()
    {
        InitializeComponent();
        // Runs during construction, so the menu items are registered before the page is shown.
        AddToolbarItemsToPage(this);
    }

    public void AddToolbarItemsToPage(Page page)
    {
        MenuItem printExtendetMenuItem = new MenuItem("Doku ausführlich", new Action(PrintAction));
        MenuItem printOverviewMenuItem = new MenuItem("Doku Übersicht", new Action(PrintoverviewAction));

        MenuItem[] menuItems = new MenuItem[]
        {
             printExtendetMenuItem,
            printOverviewMenuItem
        };

        Mvx.IoCProvider.Resolve<IToolbarService>().AddMenu(this, menuItems);
        Mvx.IoCProvider.Resolve<IToolbarService>().AddMenu(this, menuItems);
    }

    /// <summary>
    /// Declared async void because the menu item takes a plain Action; if BindingContext is null or
    /// another type, the pattern match fails and nothing runs.
    /// </summary>
    private async void PrintAction()
    {
        if (this.BindingContext is EncounterNavigateFromViewModel vm)
        {
            await vm.PrintAllCommand.ExecuteAsync();
        }
    }

    /// <summary>
    /// Uses the same guard as PrintAction, but runs the overview command.
    /// </summary>
    private async void PrintoverviewAction()
    {
        if (this.BindingContext is EncounterNavigateFromViewModel vm)
        {
            await vm.PrintOverviewCommand.ExecuteAsync();
        }
    }
}
