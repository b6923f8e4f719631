/*
 * Builds the medical-case section of the patient page in code: a PageSection holding a grid of
 * titled labels, an empty-state hint, and edit and clear buttons, plus a theme-dependent icon.
 * Labels bind by path to whatever binding context the returned view receives. Both buttons instead
 * look up the nearest ancestor ViewPatientViewModel for their commands, so the view must sit
 * beneath a view whose binding context is that view model. Nothing is stored on the page, and each
 * call returns a new tree.
 */
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using CalmeTor.Core.Resources;
using CalmeTor.Forms.Controls;
using CalmeTor.Forms.Converters;
using CalmeTor.Core.ViewModels.Contacts;
using ContactTexts = CalmeTor.Core.Resources.Contacts;

namespace CalmeTor.Forms.Pages.Contacts
{
    public partial class ViewPatientPage
    {
        /// <summary>
        /// Returns a freshly built view typed as object, and the caller supplies its binding
        /// context. The paths EtLine, BirthdayLine, GravidityParityLine, IsEmpty and MedicalCase.*
        /// resolve against that context. In Xamarin.Forms a path missing on the context leaves the
        /// label unbound instead of throwing.
        /// </summary>
        internal object LoadDataTemplate()
        {
            // ChildName and Comment are read through MedicalCase and passed through
            // EmptyStringToNullConverter. The other three lines bind directly to properties of the
            // context itself.
            var section = new PageSection
            {
                InnerContent = new StackLayout
                {
                    Children =
                                   {
                            new Grid {
                                // The four auto-height rows hold the ET and birthday lines, then
                                // child name beside gravidity/parity, then the comment spanning
                                // all three columns, then the buttons. Columns 0 and 2 split the
                                // remaining width equally around a fixed 12-unit gutter, so a
                                // 300-unit-wide grid gives 144, 12 and 144.
                                RowDefinitions =
                                {
                                    new RowDefinition {Height = GridLength.Auto },
                                    new RowDefinition {Height = GridLength.Auto },
                                    new RowDefinition {Height = GridLength.Auto },
                                    new RowDefinition {Height = GridLength.Auto }
                                },
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                                    new ColumnDefinition {Width = new GridLength(12, GridUnitType.Absolute)},
                                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                                },
                                Children =
                                {
                                    new Controls.TitledLabel { Title = ContactTexts.EtLine }
                                    .Bind(Controls.TitledLabel.TextProperty, "EtLine").Row(0).Column(0),
                                    new Controls.TitledLabel { Title = ContactTexts.BirthdayLine }
                                    .Bind(Controls.TitledLabel.TextProperty, "BirthdayLine").Row(0).Column(2),
                                    new Controls.TitledLabel { Title = ContactTexts.ChildName }
                                    .Bind(Controls.TitledLabel.TextProperty, "MedicalCase.ChildName", converter: Converters.Converters.EmptyStringToNullConverter).Row(1).Column(0),
                                    new Controls.TitledLabel { Title = ContactTexts.GravidityParityLine }
                                    .Bind(Controls.TitledLabel.TextProperty, "GravidityParityLine").Row(1).Column(2),
                                    new Controls.TitledLabel { Title = ContactTexts.Comment }
                                    .Bind(Controls.TitledLabel.TextProperty, "MedicalCase.Comment", converter: Converters.Converters.EmptyStringToNullConverter).Row(2).Column(0).ColumnSpan(3),
                                    new Label
                                    {
                                        Text = ContactTexts.NoInformationYet,
                                        FontAttributes = FontAttributes.Italic,
                                        Opacity = 0.4,
                                        IsVisible = false,
                                        Style = new Style(typeof(Label))
                                        {
                                            Setters =
                                            {
                                                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }
                                            },
                                            Triggers =
                                            {
                                                new DataTrigger(typeof(Label))
                                                {
                                                    // The hint label spans row 0 across all columns and
                                                    // so overlays the ET and birthday labels. Its style
                                                    // hides it by default, and this trigger shows it
                                                    // only while IsEmpty matches "True". Below, Clear
                                                    // passes "." (the whole bound context) as its
                                                    // parameter, while Edit passes only MedicalCase.
                                                    Binding = new Binding("IsEmpty"),
                                                    Value = "True",
                                                    Setters =
                                                    {
                                                        new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    .ColumnSpan(3).Row(0).Column(0)
                                    ,

                                    new Button
                                    {
                                        Text = ContactTexts.Edit,
                                        HorizontalOptions = LayoutOptions.End
                                    }
                                    .DynamicResource(VisualElement.StyleProperty, "EditButton")
                                    .Row(3).Column(2)
                                    .Bind(Button.CommandProperty, "EditMedicalCaseCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ViewPatientViewModel)))
                                    .Bind(Button.CommandParameterProperty, "MedicalCase"),
                                    new Button
                                    {
                                        Text = ContactTexts.Clear,
                                        HorizontalOptions = LayoutOptions.Start
                                    }
                                    .DynamicResource(VisualElement.StyleProperty, "DeleteButton")
                                    .Row(3).Column(0)
                                    .Bind(Button.CommandProperty, "DeleteMedicalCaseCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ViewPatientViewModel)))
                                    .Bind(Button.CommandParameterProperty, ".")
                                }
                            }
                        }
                }
            };
            // The first image applies under the light theme and the second under the dark theme,
            // and the icon follows later theme changes.
            section.SetOnAppTheme<object>(PageSection.IconProperty, "baby_schwarz.png", "baby_white.png");
            return section;

        }
    }
}
