/*
 * Builds the patient detail page in code: a scrolling stack with a name bar and edit button, then
 * address, phone, mail and birthday sections, two item lists with header buttons, a comment
 * section and a delete button. The controls bind by path to the page's binding context, which
 * supplies the Patient data, the lists and the commands. Shared page styles hide labels whose text
 * is null and turn section separators on or off from the last-visible-child flag that the behavior
 * sets on the stack. Static helpers build the repeated pieces. GetStaticStyle reads application
 * resources, so those must be loaded before the page is built.
 */
using CalmeTor.Core.ViewModels;
using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Controls;
using CalmeTor.Forms.Controls.Behaviors;
using Xamarin.Forms;
using ContactsResources = CalmeTor.Core.Resources.Contacts;
using ItemsView = CalmeTor.Forms.Controls.ItemsView;
using ValueConverters = CalmeTor.Forms.Converters.Converters;

namespace CalmeTor.Forms.Pages.Contacts
{
    public partial class ViewPatientPage : ContentPage
    {
        /// <summary>
        /// Fields bound through EmptyStringToNullConverter yield null for empty strings, so the
        /// null-text triggers hide them. The paired separator triggers only work because
        /// IdentifyFirstAndLastChild is set on the content stack below; without it, the separator
        /// setters never fire.
        /// </summary>
        private void InitializeComponent()
        {
            var labelTrigger = new Trigger(typeof(Label)) { Property = Label.TextProperty, Value = null };
            labelTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            var labelStyle = new Style(typeof(Label));
            labelStyle.Triggers.Add(labelTrigger);
            labelStyle.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = Device.RuntimePlatform == Device.Android ? Color.Black : Color.Default
            });

            var titledLabelTrigger = new Trigger(typeof(TitledLabel)) { Property = TitledLabel.TextProperty, Value = null };
            titledLabelTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            var titledLabelStyle = new Style(typeof(TitledLabel));
            titledLabelStyle.Triggers.Add(titledLabelTrigger);

            var lastChildTrigger = new Trigger(typeof(PageSection))
            {
                Property = FirstAndLastVisibleChildBehavior.IsLastVisibleChildProperty,
                Value = true
            };
            lastChildTrigger.Setters.Add(new Setter { Property = PageSection.ShowSeparatorProperty, Value = false });
            var notLastChildTrigger = new Trigger(typeof(PageSection))
            {
                Property = FirstAndLastVisibleChildBehavior.IsLastVisibleChildProperty,
                Value = false
            };
            notLastChildTrigger.Setters.Add(new Setter { Property = PageSection.ShowSeparatorProperty, Value = true });
            var pageSectionStyle = new Style(typeof(PageSection));
            pageSectionStyle.Triggers.Add(lastChildTrigger);
            pageSectionStyle.Triggers.Add(notLastChildTrigger);

            Resources = new ResourceDictionary { labelStyle, titledLabelStyle, pageSectionStyle };

            SetBinding(TitleProperty, "Patient.Name");
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            var content = new StackLayout { Padding = new Thickness(5) };
            content.SetValue(FirstAndLastVisibleChildBehavior.IdentifyFirstAndLastChildProperty, true);
            var scrollView = new ScrollView();

            var navigationBar = new Grid
            {
                IsVisible = true,
                Style = GetStaticStyle("ChildViewNavigationBar"),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            var nameLabel = new Label { FontSize = 24 };
            nameLabel.SetBinding(Label.TextProperty, "Patient.NameWithTitle");
            navigationBar.Children.Add(nameLabel, 0, 0);
            var editButton = new Button();
            editButton.SetBinding(Button.CommandProperty, "EditPatientCommand");
            editButton.SetDynamicResource(VisualElement.StyleProperty, "ChildViewNavigationButton");
            editButton.ImageSource = CreateEditImageSource();
            navigationBar.Children.Add(editButton, 2, 0);
            content.Children.Add(navigationBar);

            var addressContent = new StackLayout();
            addressContent.Children.Add(CreateTitledLabel(ContactsResources.Street, "Patient.Street", ValueConverters.EmptyStringToNullConverter, "ShowMapCommand"));
            addressContent.Children.Add(CreateTitledLabel(ContactsResources.City, "PostalCodeAndCity", ValueConverters.EmptyStringToNullConverter, "ShowMapCommand"));
            addressContent.Children.Add(CreateTitledLabel(null, "Patient.Country.Name", ValueConverters.CountryNameConverter, "ShowMapCommand"));
            content.Children.Add(CreateSection("ic_home_black_24dp.png", "ic_home_white_24dp.png", addressContent));

            var phoneContent = new StackLayout();
            phoneContent.Children.Add(CreateTitledLabel(ContactsResources.Private, "Patient.PhoneNumber", ValueConverters.EmptyStringToNullConverter, "CallFirstPhoneNumberCommand"));
            phoneContent.Children.Add(CreateTitledLabel(ContactsResources.Mobile, "Patient.SecondPhoneNumber", ValueConverters.EmptyStringToNullConverter, "CallSecondPhoneNumberCommand"));
            content.Children.Add(CreateSection("ic_call_black_24dp.png", "ic_call_white_24dp.png", phoneContent));

            var mailContent = new StackLayout { Spacing = 0 };
            mailContent.Children.Add(new BoxView { HeightRequest = 1 });
            mailContent.Children.Add(CreateTitledLabel(ContactsResources.Mail, "Patient.Email", ValueConverters.EmptyStringToNullConverter, "SendMailCommand"));
            content.Children.Add(CreateSection("ic_mail_outline_black_24dp.png", "ic_mail_outline_white_24dp.png", mailContent));

            var birthdayContent = new StackLayout();
            birthdayContent.Children.Add(CreateTitledLabel(ContactsResources.BirthdayOfThePatient, "Patient.Birthday", ValueConverters.DateStringConverter, null));
            content.Children.Add(CreateSection("ic_person_black_24dp.png", "ic_person_white_24dp.png", birthdayContent));

            content.Children.Add(CreateListHeader(ContactsResources.MedicalCase, ContactsResources.NewMedicalCase, "CreateMedicalCaseCommand", new Thickness(0, 10, 0, 10)));

            var medicalCasesView = new ItemsView { VerticalOptions = LayoutOptions.FillAndExpand };
            medicalCasesView.SetBinding(ItemsView.ItemsSourceProperty, "MedicalCases");
            medicalCasesView.SetValue(ItemsView.ItemTemplateProperty, new DataTemplate(new MedicalCaseItemTemplate { root = this }.LoadDataTemplate));
            content.Children.Add(medicalCasesView);

            content.Children.Add(CreateListHeader(ContactsResources.InsurantData, ContactsResources.NewInsurantData, "CreateInsurantCommand", new Thickness(0, 0, 0, 10)));

            var insurantsView = new ItemsView { VerticalOptions = LayoutOptions.FillAndExpand };
            insurantsView.SetBinding(ItemsView.ItemsSourceProperty, "Insurants");
            insurantsView.SetValue(ItemsView.ItemTemplateProperty, new DataTemplate(new InsurantItemTemplate { root = this }.LoadDataTemplate));
            content.Children.Add(insurantsView);

            var commentContent = new StackLayout();
            var commentLabel = new Label();
            commentLabel.SetBinding(Label.TextProperty, "Patient.Comment", converter: ValueConverters.EmptyStringToNullConverter);
            commentContent.Children.Add(commentLabel);
            content.Children.Add(CreateSection("ic_comment_black_24dp.png", "ic_comment_white_24dp.png", commentContent));

            var deleteButton = new Button
            {
                Style = GetStaticStyle("DeleteButton"),
                Text = ContactsResources.Clear
            };
            deleteButton.SetBinding(Button.CommandProperty, "DeletePatientCommand");
            deleteButton.SetBinding(VisualElement.IsEnabledProperty, "CanDeletePatient");
            content.Children.Add(deleteButton);

            scrollView.Content = content;
            Content = scrollView;
        }

        private static ImageSource CreateEditImageSource()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.UWP:
                    return new FontImageSource { FontFamily = "Segoe MDL2 Assets", Glyph = "\uE70F", Size = 16 };
                case Device.Android:
                    var themedImage = new FileImageSource();
                    themedImage.SetOnAppTheme(FileImageSource.FileProperty, "create_black_24dp.png", "create_white_24dp.png");
                    return themedImage;
                case Device.iOS:
                    return new FileImageSource { File = "create_button_24dp.png" };
                default:
                    // Platforms not listed get no image, so the edit button has no icon there.
                    return null;
            }
        }

        private static TitledLabel CreateTitledLabel(string title, string textPath, IValueConverter converter, string commandPath)
        {
            var label = new TitledLabel();
            // The birthday label passes a null command, so it stays unbound; the country label
            // passes a null title, so Title stays unset.
            if (commandPath != null)
                label.SetBinding(TitledLabel.CommandProperty, commandPath);
            if (title != null)
                label.SetValue(TitledLabel.TitleProperty, title);
            label.SetBinding(TitledLabel.TextProperty, textPath, converter: converter);
            return label;
        }

        private static PageSection CreateSection(string lightIcon, string darkIcon, View innerContent)
        {
            var section = new PageSection();
            // The icon follows the app theme: the first file is used in the light theme and the
            // second in the dark theme.
            section.SetOnAppTheme(PageSection.IconProperty, lightIcon, darkIcon);
            section.SetValue(PageSection.InnerContentProperty, innerContent);
            return section;
        }

        private static PageSection CreateListHeader(string title, string buttonText, string commandPath, Thickness margin)
        {
            var grid = new Grid
            {
                Margin = margin,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            var titleLabel = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                FontSize = GetHeaderFontSize(),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Text = title,
                VerticalOptions = LayoutOptions.Center
            };
            grid.Children.Add(titleLabel, 0, 0);

            var button = new Button
            {
                Style = GetStaticStyle("EditButton"),
                Text = buttonText,
                VerticalOptions = LayoutOptions.Center
            };
            if (Device.RuntimePlatform == Device.Android)
                button.Padding = new Thickness(8, 0, 8, 0);
            button.SetBinding(Button.CommandProperty, commandPath);
            grid.Children.Add(button, 1, 0);

            var section = new PageSection();
            // A zero icon width gives the whole row to the header grid, since headers have no
            // icon.
            section.SetValue(PageSection.IconWidthProperty, new GridLength(0));
            section.SetValue(PageSection.InnerContentProperty, grid);
            return section;
        }

        private static double GetHeaderFontSize()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return Device.GetNamedSize(NamedSize.Small, typeof(Label));
                case Device.iOS:
                    return Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                default:
                    // Other platforms, UWP among them, use a fixed size of 24.
                    return 24;
            }
        }

        private static Style GetStaticStyle(string key)
        {
            // A missing key yields null, so the control keeps its default style; a stored value
            // that is not a Style throws on the cast.
            return Application.Current.Resources.TryGetValue(key, out var value) ? (Style)value : null;
        }
    }
}
