/*
 * Builds the page in code: a header with GarleLixInfo and a search bar bound to SearchTerm, then a
 * grouped ListView bound to GroupedMioEntries. Each entry kind gets a DataTemplate whose cells
 * come from a small loader object, and a MioDataTemplateSelector holding all of them picks one per
 * item. The templates, the selector and two colors go into the page's resources before any view is
 * built.
 */
using System;
using System.Collections.Generic;
using CalmeTor.Forms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace CalmeTor.Forms.Pages.Documentation.Mios;

public partial class AllMioPage : ContentPage
{
    /// <summary>
    /// The parents array is shared with each loader: its first slot stays null until the
    /// DataTemplate exists and then holds it. The header views use the light color normally and a
    /// dark color in the dark theme. Content is set only after the whole tree is built.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
        NameScope.SetNameScope(this, nameScope);
        nameScope.RegisterName("Page", this);
        if (StyleId == null)
        {
            StyleId = "Page";
        }
        Page = this;

        var lightHeaderColor = new OnPlatform<Color>();
        lightHeaderColor.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = Color.FromHex("#eeeeee") });
        lightHeaderColor.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = Color.FromHex("#eeeeee") });
        lightHeaderColor.Platforms.Add(new On { Platform = new List<string> { "UWP" }, Value = Color.FromHex("#c9c9c9") });
        var documentationAppColor = Color.FromHex("#458CA1");

        var templates = new ResourceDictionary();

        DataTemplate AddTemplate(string key, Func<object[], Func<object>> createLoader)
        {
            var parents = new object[] { null, templates, this };
            var template = new DataTemplate(createLoader(parents));
            parents[0] = template;
            templates.Add(key, template);
            return template;
        }

        var labelTemplate = AddTemplate("TheLabelTemplate", parents => new LabelTemplateLoader { parentValues = parents, root = this }.LoadDataTemplate);
        var textTemplate = AddTemplate("TheTextTemplate", parents => new TextTemplateLoader { parentValues = parents, root = this }.LoadDataTemplate);
        var textMultilineTemplate = AddTemplate("TheTextMultilineTemplate", parents => new TextMultilineTemplateLoader { parentValues = parents, root = this }.LoadDataTemplate);
        var intTemplate = AddTemplate("TheIntTemplate", parents => new IntTemplateLoader { parentValues = parents, root = this }.LoadDataTemplate);
        var phoneNumberTemplate = AddTemplate("ThePhoneNumberTemplate", parents => new PhoneNumberTemplateLoader { parentValues = parents, root = this }.LoadDataTemplate);
        var boolTemplate = AddTemplate("TheBoolTemplate", parents => new BoolTemplateLoader { parentValues = parents, root = this }.LoadDataTemplate);
        var dateTemplate = AddTemplate("TheDateTemplate", parents => new DateTemplateLoader { parentValues = parents, root = this }.LoadDataTemplate);
        var timeTemplate = AddTemplate("TheTimeTemplate", parents => new TimeTemplateLoader { parentValues = parents, root = this }.LoadDataTemplate);
        var childTemplate = AddTemplate("TheChildTemplate", parents => new ChildTemplateLoader { parentValues = parents, root = this }.LoadDataTemplate);
        var comboboxTemplate = AddTemplate("TheComboboxTemplate", parents => new ComboboxTemplateLoader { parentValues = parents, root = this }.LoadDataTemplate);
        var multiChoiceTemplate = AddTemplate("TheMultiChoiceTemplate", parents => new MultiChoiceTemplateLoader { parentValues = parents, root = this }.LoadDataTemplate);
        var pickerRadioTemplate = AddTemplate("ThePickerRadioTemplate", parents => new PickerRadioTemplateLoader { parentValues = parents, root = this }.LoadDataTemplate);
        var multipleChoiceEnumTemplate = AddTemplate("TheMultipleChoiceEnumTemplate", parents => new MultipleChoiceEnumTemplateLoader { parentValues = parents, root = this }.LoadDataTemplate);
        var infoButtonTemplate = AddTemplate("TheInfoButtonTemplate", parents => new InfoButtonTemplateLoader { parentValues = parents, root = this }.LoadDataTemplate);
        var consultingtopicslistTemplate = AddTemplate("TheConsultingtopicslistButtonTemplate", parents => new ConsultingTopicsListTemplateLoader { parentValues = parents, root = this }.LoadDataTemplate);
        var pdfViewerTemplate = AddTemplate("ThePdfViewerTemplate", parents => new PdfViewerTemplateLoader { parentValues = parents, root = this }.LoadDataTemplate);
        var textFormatedTemplate = AddTemplate("TheTextFormatedTemplate", parents => new TextFormatedTemplateLoader { parentValues = parents, root = this }.LoadDataTemplate);

        var selector = new MioDataTemplateSelector
        {
            TextTemplate = textTemplate,
            TextMultilineTemplate = textMultilineTemplate,
            IntTemplate = intTemplate,
            BoolTemplate = boolTemplate,
            DateTemplate = dateTemplate,
            ChildTemplate = childTemplate,
            TimeTemplate = timeTemplate,
            ComboboxTemplate = comboboxTemplate,
            MultiChoiceTemplate = multiChoiceTemplate,
            PickerRadioTemplate = pickerRadioTemplate,
            MultipleChoiceEnumTemplate = multipleChoiceEnumTemplate,
            PhoneNumberTemplate = phoneNumberTemplate,
            InfoButtonTemplate = infoButtonTemplate,
            LabelTemplate = labelTemplate,
            ConsultingtopicslistTemplate = consultingtopicslistTemplate,
            PdfViewerTemplate = pdfViewerTemplate,
            TextFormatedTemplate = textFormatedTemplate,
        };
        templates.Add("DataTemplateSelector", selector);

        Title = "Dokumentation bearbeiten";
        SetValue(iOSSpecific.Page.UseSafeAreaProperty, true);

        Resources.Add("LightHeaderColor", lightHeaderColor);
        Resources.Add("DocumentationAppColor", documentationAppColor);
        Resources.Add(templates);

        Color headerColor = lightHeaderColor;
        var darkHeaderColor = Color.FromHex("#131313");

        var headerLayout = new StackLayout();
        headerLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty, headerColor, darkHeaderColor);
        headerLayout.Orientation = StackOrientation.Vertical;

        var dokuInfo = new GarleLixInfo();
        dokuInfo.SetBinding(GarleLixInfo.HeaderProperty, new Binding("Header"));
        dokuInfo.SetAppThemeColor(VisualElement.BackgroundColorProperty, headerColor, darkHeaderColor);
        dokuInfo.SetBinding(GarleLixInfo.TextProperty, new Binding("Text"));
        dokuInfo.SetBinding(GarleLixInfo.EncounterTextProperty, new Binding("EncounterText"));
        dokuInfo.HorizontalOptions = LayoutOptions.FillAndExpand;
        headerLayout.Children.Add(dokuInfo);

        var searchBar = new Controls.SearchBar
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
        };
        searchBar.SetAppThemeColor(VisualElement.BackgroundColorProperty, headerColor, darkHeaderColor);
        searchBar.SetBinding(Xamarin.Forms.SearchBar.TextProperty, new Binding("SearchTerm"));
        if (Device.RuntimePlatform == Device.UWP)
        {
            searchBar.Margin = new Thickness(16, 0, 16, 8);
        }
        headerLayout.Children.Add(searchBar);

        var mainLayout = new StackLayout();
        mainLayout.Children.Add(headerLayout);

        var listView = new ListView
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HasUnevenRows = true,
            SelectionMode = ListViewSelectionMode.None,
            GroupDisplayBinding = new Binding("Title"),
            IsGroupingEnabled = true,
        };
        listView.SetBinding(ListView.ItemsSourceProperty, new Binding("GroupedMioEntries"));
        listView.ItemTemplate = selector;

        var groupHeaderParents = new object[] { null, listView, mainLayout, this };
        var groupHeaderTemplate = new DataTemplate(new GroupHeaderTemplateLoader { parentValues = groupHeaderParents, root = this }.LoadDataTemplate);
        groupHeaderParents[0] = groupHeaderTemplate;
        listView.GroupHeaderTemplate = groupHeaderTemplate;
        mainLayout.Children.Add(listView);

        var separator = new BoxView
        {
            HeightRequest = 1,
            BackgroundColor = Color.Black,
        };
        mainLayout.Children.Add(separator);

        Content = mainLayout;
    }

    /// <summary>
    /// Set to this page during InitializeComponent, under the same name registered in the name
    /// scope.
    /// </summary>
    private AllMioPage Page;

    /// <summary>A template of the page: the cell that one of its helpers makes.</summary>
    private abstract class TemplateLoader
    {
        /// <summary>
        /// The array from InitializeComponent, whose first slot is this loader's own template.
        /// </summary>
        internal object[] parentValues;
        internal AllMioPage root;

        /// <summary>
        /// The DataTemplate calls this each time it creates a cell, so every call builds a new
        /// view.
        /// </summary>
        internal abstract object LoadDataTemplate();
    }

    private sealed class LabelTemplateLoader : TemplateLoader { internal override object LoadDataTemplate() => CreateHeadTemplate().CreateContent(); }
    private sealed class TextTemplateLoader : TemplateLoader { internal override object LoadDataTemplate() => CreateTextTemplate().CreateContent(); }
    private sealed class TextMultilineTemplateLoader : TemplateLoader { internal override object LoadDataTemplate() => CreateMultilineTemplate().CreateContent(); }
    private sealed class IntTemplateLoader : TemplateLoader { internal override object LoadDataTemplate() => CreateNumericTemplate().CreateContent(); }
    private sealed class PhoneNumberTemplateLoader : TemplateLoader { internal override object LoadDataTemplate() => CreateTelephoneTemplate().CreateContent(); }
    private sealed class BoolTemplateLoader : TemplateLoader { internal override object LoadDataTemplate() => CreateSwitchTemplate().CreateContent(); }
    private sealed class DateTemplateLoader : TemplateLoader { internal override object LoadDataTemplate() => root.DatePickerWithInfoTemplate.CreateContent(); }
    private sealed class TimeTemplateLoader : TemplateLoader { internal override object LoadDataTemplate() => root.TimePickerWithInfoTemplate.CreateContent(); }
    private sealed class ChildTemplateLoader : TemplateLoader { internal override object LoadDataTemplate() => root.ButtonWithDataIcon.CreateContent(); }
    private sealed class ComboboxTemplateLoader : TemplateLoader { internal override object LoadDataTemplate() => root.PickerCellToUseDataTemplate.CreateContent(); }
    private sealed class MultiChoiceTemplateLoader : TemplateLoader { internal override object LoadDataTemplate() => CreateMultiChoiceCell(); }
    private sealed class PickerRadioTemplateLoader : TemplateLoader { internal override object LoadDataTemplate() => CreatePickerRadioCell(); }
    private sealed class MultipleChoiceEnumTemplateLoader : TemplateLoader { internal override object LoadDataTemplate() => root.CreateOpenButtonCell(); }
    private sealed class InfoButtonTemplateLoader : TemplateLoader { internal override object LoadDataTemplate() => CreateShowMessageCell(); }
    private sealed class ConsultingTopicsListTemplateLoader : TemplateLoader { internal override object LoadDataTemplate() => CreateTopicsListCell(); }
    private sealed class PdfViewerTemplateLoader : TemplateLoader { internal override object LoadDataTemplate() => CreateNamedButtonCell(); }
    private sealed class TextFormatedTemplateLoader : TemplateLoader { internal override object LoadDataTemplate() => CreateMioPropertyCellTemplate().CreateContent(); }
    /// <summary>
    /// Unlike the other loaders, this one is built with the ListView and the main layout in
    /// parentValues.
    /// </summary>
    private sealed class GroupHeaderTemplateLoader : TemplateLoader { internal override object LoadDataTemplate() => root.LoadDataTemplate(); }
}
