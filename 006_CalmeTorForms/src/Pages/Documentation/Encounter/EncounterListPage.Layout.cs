using CalmeTor.Core.ViewModels.Documentation;
using CalmeTor.Forms.Controls;
using CalmeTor.Forms.Controls.Behaviors;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ContactTexts = CalmeTor.Core.Resources.Contacts;
using Expander = Xamarin.CommunityToolkit.UI.Views.Expander;
using ValueConverters = CalmeTor.Forms.Converters.Converters;

namespace CalmeTor.Forms.Pages.Documentation.Encounter
{
    public partial class EncounterListPage : ContentPage
    {
        private EncounterListPage Page;
        private Expander MyExpander;
        private Expander CaseExpander;

        /// <summary>The template of a visit: the page's visit item.</summary>
        private sealed class EncounterTemplate
        {
            internal object[] parentValues;
            internal EncounterListPage root;

            internal object LoadDataTemplate() => root.LoadEncounterItemTemplate();
        }

        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent()
        {
            var myExpander = new Expander();
            var caseExpander = new Expander();

            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("Page", this);
            if (StyleId == null)
                StyleId = "Page";
            nameScope.RegisterName("MyExpander", myExpander);
            if (myExpander.StyleId == null)
                myExpander.StyleId = "MyExpander";
            nameScope.RegisterName("CaseExpander", caseExpander);
            if (caseExpander.StyleId == null)
                caseExpander.StyleId = "CaseExpander";
            Page = this;
            MyExpander = myExpander;
            CaseExpander = caseExpander;

            var emptyStringToNull = ValueConverters.EmptyStringToNullConverter;

            // Page resources
            var labelTextColor = new OnPlatform<Color>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "Android" }, Value = Color.Black },
                    new On { Platform = new List<string> { "iOS" }, Value = Color.Default }
                }
            };
            var labelStyle = new Style(typeof(Label))
            {
                Setters = { new Setter { Property = Label.TextColorProperty, Value = labelTextColor } },
                Triggers =
                {
                    new Trigger(typeof(Label))
                    {
                        Property = Label.TextProperty,
                        Value = null,
                        Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
                    }
                }
            };
            var titledLabelStyle = new Style(typeof(TitledLabel))
            {
                Triggers =
                {
                    new Trigger(typeof(TitledLabel))
                    {
                        Property = TitledLabel.TextProperty,
                        Value = null,
                        Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
                    }
                }
            };
            var pageSectionStyle = new Style(typeof(PageSection))
            {
                Triggers =
                {
                    new Trigger(typeof(PageSection))
                    {
                        Property = FirstAndLastVisibleChildBehavior.IsLastVisibleChildProperty,
                        Value = true,
                        Setters = { new Setter { Property = PageSection.ShowSeparatorProperty, Value = false } }
                    },
                    new Trigger(typeof(PageSection))
                    {
                        Property = FirstAndLastVisibleChildBehavior.IsLastVisibleChildProperty,
                        Value = false,
                        Setters = { new Setter { Property = PageSection.ShowSeparatorProperty, Value = true } }
                    }
                }
            };
            Resources = new ResourceDictionary { labelStyle, titledLabelStyle, pageSectionStyle };
            Title = "Übersicht";

            // Navigation bar and title
            var navigationBar = new ChildViewNavigationBar();
            navigationBar.SetBinding(ChildViewNavigationBar.TitleProperty, "Title");
            navigationBar.SetBinding(ChildViewNavigationBar.CancelCommandProperty, "CancelCommand");
            navigationBar.SetBinding(ChildViewNavigationBar.PrintCommandProperty, "PrintCommand");
            navigationBar.SetBinding(ChildViewNavigationBar.ShowPractitonerInfoCommandProperty, "ShowPractitonerInfoCommand");
            navigationBar.SetBinding(ChildViewNavigationBar.DoneCommandProperty, "ShowOldDocumentationsCommand");

            var titleLabel = new Label
            {
                FontSize = 24d,
                TextColor = new Color(0.2705882489681244, 0.5490196347236633, 0.6313725709915161, 1d),
                IsVisible = Device.Idiom != TargetIdiom.Tablet
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");

            // Base data expander
            myExpander.SetBinding(Expander.IsExpandedProperty, "IsExpandedMyExpander");
            var myExpanderTap = new TapGestureRecognizer();
            myExpanderTap.SetBinding(TapGestureRecognizer.CommandProperty, "MyExpanderTappedCommand");
            myExpander.GestureRecognizers.Add(myExpanderTap);
            myExpander.Header = CreateExpanderHeader("Stammdaten", "EditBaseDataCommand", myExpander);

            var addressGrid = CreateGrid(3, 0.5, 20);
            var streetLabel = CreateTitledLabel(0, 1, ContactTexts.Address, "StreetAndNumber", emptyStringToNull);
            streetLabel.IsVisible = true;
            addressGrid.Children.Add(streetLabel);
            addressGrid.Children.Add(CreateUntitledLabel(1, 1, "CityAndPlz", emptyStringToNull));
            addressGrid.Children.Add(CreateUntitledLabel(2, 1, "Country", ValueConverters.CountryNameConverter));
            var addressSection = CreateSection("ic_home_black_24dp.png", "ic_home_white_24dp.png", addressGrid);

            var phoneGrid = CreateGrid(2, 0.5, 10, 10);
            var phoneLabel = CreateTitledLabel(0, 1, ContactTexts.Private, "Phone", emptyStringToNull);
            phoneLabel.IsVisible = true;
            phoneLabel.SetBinding(TitledLabel.CommandProperty, "CallFirstPhoneNumberCommand");
            phoneGrid.Children.Add(phoneLabel);
            var mobileLabel = CreateTitledLabel(0, 2, ContactTexts.Mobile, "Mobile", emptyStringToNull);
            mobileLabel.IsVisible = true;
            mobileLabel.SetBinding(TitledLabel.CommandProperty, "CallSecondPhoneNumberCommand");
            phoneGrid.Children.Add(mobileLabel);
            var phoneSection = CreateSection("ic_call_black_24dp.png", "ic_call_white_24dp.png", phoneGrid);

            var mailGrid = CreateGrid(1, 0.5, 20);
            mailGrid.Children.Add(new BoxView { HeightRequest = 1d });
            var mailLabel = CreateTitledLabel(0, 1, ContactTexts.Mail, "Email");
            mailLabel.SetBinding(TitledLabel.CommandProperty, "SendMailCommand");
            mailGrid.Children.Add(mailLabel);
            var mailSection = CreateSection("ic_mail_outline_black_24dp.png", "ic_mail_outline_white_24dp.png", mailGrid);

            var birthdayGrid = CreateGrid(1, 0.5, 20);
            birthdayGrid.Children.Add(CreateTitledLabel(0, 1, ContactTexts.BirthdayOfThePatient, "Birthday"));
            var birthdaySection = CreateSection("ic_person_black_24dp.png", "ic_person_white_24dp.png", birthdayGrid);

            var baseDataContent = new ContentView
            {
                Margin = new Thickness(15d, 0d, 15d, 0d),
                Content = new StackLayout { Children = { addressSection, phoneSection, mailSection, birthdaySection } }
            };
            var baseDataTap = new TapGestureRecognizer();
            baseDataTap.SetBinding(TapGestureRecognizer.CommandProperty, "EditBaseDataCommand");
            baseDataContent.GestureRecognizers.Add(baseDataTap);
            myExpander.Content = baseDataContent;

            // Medical case expander
            caseExpander.SetBinding(Expander.IsExpandedProperty, "IsExpandedCaseExpander");
            var caseExpanderTap = new TapGestureRecognizer();
            caseExpanderTap.SetBinding(TapGestureRecognizer.CommandProperty, "CaseExpanderTappedCommand");
            caseExpander.GestureRecognizers.Add(caseExpanderTap);
            caseExpander.Header = CreateExpanderHeader("Angaben zur Betreuung", "EditMedicalCaseDataCommand", caseExpander);

            var caseGrid = CreateGrid(4, 0.5, 10, 10);
            caseGrid.Children.Add(CreateTitledLabel(1, 1, ContactTexts.EtLine, "CalculatedDueDate"));
            caseGrid.Children.Add(CreateTitledLabel(1, 2, ContactTexts.BirthdayLine, "DateOfBirthChild"));
            caseGrid.Children.Add(CreateTitledLabel(0, 1, ContactTexts.ChildName, "NameChild", emptyStringToNull));
            caseGrid.Children.Add(CreateTitledLabel(2, 1, ContactTexts.GravidityParityLine, "GravidaPara"));
            var commentLabel = CreateTitledLabel(3, 1, ContactTexts.Comment, "Comment", emptyStringToNull);
            Grid.SetColumnSpan(commentLabel, 2);
            caseGrid.Children.Add(commentLabel);
            var caseSection = CreateSection("baby_schwarz.png", "baby_weiß.png", caseGrid);

            var caseContent = new ContentView
            {
                Margin = new Thickness(15d, 0d, 15d, 0d),
                Content = new ScrollView { Content = caseSection }
            };
            var caseContentTap = new TapGestureRecognizer();
            caseContentTap.SetBinding(TapGestureRecognizer.CommandProperty, "EditMedicalCaseDataCommand");
            caseContent.GestureRecognizers.Add(caseContentTap);
            caseExpander.Content = caseContent;

            var expanderArea = new StackLayout
            {
                Children = { new ScrollView { Content = new StackLayout { Children = { myExpander, caseExpander } } } }
            };
            Grid.SetRow(expanderArea, 0);

            // Encounter list
            var newEncounterButton = new Button
            {
                Text = "Neuer Besuch",
                Style = (Style)Application.Current.Resources["DefaultButton"],
                FontAttributes = FontAttributes.Bold,
                Margin = CreatePlatformMargin()
            };
            newEncounterButton.SetBinding(Button.CommandProperty, "DocumentWithNewEncounterCommand");

            var headLineLabel = new Label
            {
                FontAttributes = FontAttributes.Italic,
                Margin = CreatePlatformMargin()
            };
            headLineLabel.FontSize = Device.GetNamedSize(NamedSize.Small, headLineLabel);
            headLineLabel.SetBinding(Label.TextProperty, new Binding("HeadLineForList",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(EncounterListViewModel))));

            var encounterListView = new ListView
            {
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalScrollBarVisibility = ScrollBarVisibility.Default
            };
            encounterListView.SetBinding(ListView.ItemsSourceProperty, "Encounter");

            var encounterListLayout = new StackLayout
            {
                Margin = new Thickness(0d, 0d, 0d, 10d),
                Children = { newEncounterButton, headLineLabel, encounterListView }
            };
            var encounterArea = new StackLayout { Children = { encounterListLayout } };
            Grid.SetRow(encounterArea, 1);

            var contentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                Children = { expanderArea, encounterArea }
            };
            var contentScrollView = new ScrollView { Content = contentGrid };
            var contentLayout = new StackLayout
            {
                Margin = new Thickness(0d),
                Padding = new Thickness(0d),
                Children = { contentScrollView }
            };
            var rootLayout = new StackLayout
            {
                Margin = new Thickness(10d),
                Children = { navigationBar, titleLabel, contentLayout }
            };

            var encounterTemplateLoader = new EncounterTemplate();
            var encounterTemplate = new DataTemplate(encounterTemplateLoader.LoadDataTemplate);
            encounterTemplateLoader.parentValues = new object[]
            {
                encounterTemplate, encounterListView, encounterListLayout, encounterArea,
                contentGrid, contentScrollView, contentLayout, rootLayout, this
            };
            encounterTemplateLoader.root = this;
            encounterListView.ItemTemplate = encounterTemplate;

            Content = rootLayout;

            Grid CreateExpanderHeader(string text, string editCommandPath, Expander expander)
            {
                var header = new Grid
                {
                    RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(12, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                    }
                };

                var headerLabel = new Label
                {
                    Text = text,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(4d, 0d, 4d, 0d),
                    TextColor = Color.Black
                };
                headerLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, headerLabel);
                Grid.SetColumn(headerLabel, 0);
                header.Children.Add(headerLabel);

                var editButton = new Button
                {
                    Style = (Style)Application.Current.Resources["EditButtonIconOnly"],
                    HorizontalOptions = LayoutOptions.End
                };
                editButton.SetBinding(Button.CommandProperty, editCommandPath);
                Grid.SetColumn(editButton, 1);
                header.Children.Add(editButton);

                var arrowImage = new Image
                {
                    Margin = new Thickness(10d, 4d, 10d, 4d),
                    Source = "Pfeil_unten_Icon_sw.png"
                };
                arrowImage.Triggers.Add(new DataTrigger(typeof(Image))
                {
                    Binding = new Binding("IsExpanded", source: expander),
                    Value = true,
                    Setters = { new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("Pfeil_oben_Icon_sw.png") } }
                });
                Grid.SetColumn(arrowImage, 2);
                header.Children.Add(arrowImage);

                return header;
            }

            Grid CreateGrid(int rowCount, params double[] starColumns)
            {
                var grid = new Grid();
                for (var row = 0; row < rowCount; row++)
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                foreach (var width in starColumns)
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width, GridUnitType.Star) });
                return grid;
            }

            PageSection CreateSection(string icon, string darkIcon, Grid grid)
            {
                var section = new PageSection();
                section.SetOnAppTheme(PageSection.IconProperty, icon, darkIcon);
                section.SetValue(PageSection.InnerContentProperty, new StackLayout { Children = { grid } });
                return section;
            }

            TitledLabel CreateTitledLabel(int row, int column, string title, string textPath, IValueConverter converter = null)
            {
                var label = new TitledLabel();
                label.SetValue(TitledLabel.TitleProperty, title);
                Grid.SetRow(label, row);
                Grid.SetColumn(label, column);
                label.SetBinding(TitledLabel.TextProperty, new Binding(textPath, converter: converter));
                return label;
            }

            UntitledLabel CreateUntitledLabel(int row, int column, string textPath, IValueConverter converter)
            {
                var label = new UntitledLabel();
                Grid.SetRow(label, row);
                Grid.SetColumn(label, column);
                label.SetBinding(UntitledLabel.TextProperty, new Binding(textPath, converter: converter));
                return label;
            }

            Thickness CreatePlatformMargin()
            {
                return new OnPlatform<Thickness>
                {
                    Platforms =
                    {
                        new On { Platform = new List<string> { "Android" }, Value = new Thickness(15d, 0d, 15d, 0d) },
                        new On { Platform = new List<string> { "iOS" }, Value = new Thickness(15d, 0d, 15d, 0d) }
                    }
                };
            }
        }
    }
}
