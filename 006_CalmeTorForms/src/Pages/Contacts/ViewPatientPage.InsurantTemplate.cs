/*
 * Builds, in code, the visual tree for one insurant entry on the patient page: a page section with
 * a person icon that depends on the app theme, wrapping a two-row grid. The top row shows
 * insurance info and insurant number, bound to the item's binding context. The bottom row holds
 * edit and clear buttons whose commands come from the nearest ancestor ViewPatientViewModel.
 * Button styles come from FindStyle, which searches parentValues before application resources, so
 * page-level styles apply only if parentValues is set before LoadDataTemplate runs.
 */
using System.Collections.Generic;
using CalmeTor.Core.ViewModels.Contacts;
using CalmeTor.Forms.Controls;
using Xamarin.Forms;
using ContactResources = CalmeTor.Core.Resources.Contacts;

namespace CalmeTor.Forms.Pages.Contacts {
    
    
    /// <summary>
    /// ViewPatientPage
    /// </summary>
    public partial class ViewPatientPage : ContentPage {
        private sealed partial class InsurantItemTemplate {
            /// <summary>
            /// Objects searched in array order for style resources; when null, only application
            /// resources are searched.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Each call creates fresh controls, so every templated item gets its own section.
            /// </summary>
            internal object LoadDataTemplate() {
                var section = new PageSection();
                section.SetOnAppTheme(PageSection.IconProperty, "ic_person_black_24dp.png", "ic_person_white_24dp.png");

                var stack = new StackLayout();

                // Columns 0 and 2 split the remaining width equally, and the fixed 12-unit column
                // 1 stays empty as a gap.
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var insuranceInfoLabel = new TitledLabel();
                insuranceInfoLabel.SetValue(TitledLabel.TitleProperty, ContactResources.InsuranceInfo);
                Grid.SetRow(insuranceInfoLabel, 0);
                Grid.SetColumn(insuranceInfoLabel, 0);
                insuranceInfoLabel.SetBinding(TitledLabel.TextProperty, new Binding("InsuranceInfo"));
                grid.Children.Add(insuranceInfoLabel);

                var insurantNumberLabel = new TitledLabel();
                insurantNumberLabel.SetValue(TitledLabel.TitleProperty, ContactResources.InsurantNumber);
                Grid.SetRow(insurantNumberLabel, 0);
                Grid.SetColumn(insurantNumberLabel, 2);
                insurantNumberLabel.SetBinding(TitledLabel.TextProperty, new Binding("Insurant.InsurantNumber"));
                grid.Children.Add(insurantNumberLabel);

                var editButton = new Button();
                editButton.Style = FindStyle("EditButton");
                Grid.SetRow(editButton, 1);
                Grid.SetColumn(editButton, 0);
                // The command is looked up on the ancestor view model, while the parameter binding
                // still reads from the item, so the edit command receives the item's Insurant
                // property.
                editButton.SetBinding(Button.CommandProperty, new Binding("EditInsurantCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ViewPatientViewModel))));
                editButton.SetBinding(Button.CommandParameterProperty, new Binding("Insurant"));
                editButton.SetValue(Button.TextProperty, ContactResources.Edit);
                grid.Children.Add(editButton);

                var clearButton = new Button();
                clearButton.Style = FindStyle("DeleteButton");
                Grid.SetRow(clearButton, 1);
                Grid.SetColumn(clearButton, 2);
                clearButton.SetBinding(Button.CommandProperty, new Binding("DeleteInsurantCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ViewPatientViewModel))));
                // The "." path passes the whole item binding context to the delete command, unlike
                // the edit button, which passes only Insurant.
                clearButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                clearButton.SetValue(Button.TextProperty, ContactResources.Clear);
                grid.Children.Add(clearButton);

                stack.Children.Add(grid);
                section.SetValue(PageSection.InnerContentProperty, stack);
                return section;
            }

            /// <summary>
            /// For each parent in turn, it checks the parent as a ResourceDictionary and then as an
            /// IResourcesProvider whose resources are created, and returns the first match. A found
            /// value that is not a Style makes the cast throw InvalidCastException.
            /// </summary>
            private Style FindStyle(string key) {
                if (parentValues != null) {
                    foreach (var parent in parentValues) {
                        if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var dictionaryValue))
                            return (Style)dictionaryValue;
                        if (parent is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out var value))
                            return (Style)value;
                    }
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                    return (Style)applicationValue;
                // Reached when no parent and no application resource holds the key, including when
                // Application.Current is null.
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
