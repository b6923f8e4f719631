/*
 * Builds, in code, the cell shown for each encounter item: a ViewCell wrapping a ContentView whose
 * stack holds one styled button. The tap on the content view and the button both pass the item
 * itself as their parameter. Their commands come from the nearest ancestor binding contexts of two
 * different view model types. The button style is looked up by key, first in the page's resources
 * and then in the application's.
 */
using System.Collections.Generic;
using CalmeTor.Core.ViewModels.Documentation;
using CalmeTor.Core.ViewModels.Documentation.CaseSelection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CalmeTor.Forms.Pages.Documentation.Encounter
{
    public partial class EncounterListPage : ContentPage
    {
        private object LoadEncounterItemTemplate()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            // The relative source walks up to the first binding context of type
            // MedicalCasesListViewModel, so the command comes from that ancestor rather than from
            // the item.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("SelectCaseCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MedicalCasesListViewModel))));
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            // On Android the padding is 15 on each side and 5 at the bottom; on iOS it is 5 at the
            // top and bottom, with no side padding.
            var padding = new OnPlatform<Thickness>();
            padding.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = new Thickness(15, 0, 15, 5) });
            padding.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = new Thickness(0, 5, 0, 5) });

            var stackLayout = new StackLayout
            {
                StyleId = "StackLayout",
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = padding
            };

            var button = new Button
            {
                Style = FindStyle("DefaultButton")
            };
            button.SetBinding(Button.CommandProperty,
                new Binding("SelectEncounterCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(EncounterListViewModel))));
            button.SetBinding(Button.CommandParameterProperty, new Binding("."));
            button.SetBinding(Button.TextProperty, new Binding("FromTo"));
            stackLayout.Children.Add(button);

            var contentView = new ContentView
            {
                Content = stackLayout
            };
            contentView.GestureRecognizers.Add(tapGestureRecognizer);

            var viewCell = new ViewCell
            {
                View = contentView
            };

            // The cell gets its own name scope, and the stack layout is registered in it under the
            // name "StackLayout".
            var nameScope = new NameScope();
            NameScope.SetNameScope(viewCell, nameScope);
            ((INameScope)nameScope).RegisterName("StackLayout", stackLayout);

            return viewCell;
        }

        private Style FindStyle(string key)
        {
            object value;
            // Page resources take precedence, and a value found here that is not a Style returns
            // null without checking the application's resources.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
