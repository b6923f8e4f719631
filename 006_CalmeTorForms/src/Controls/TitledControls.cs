/*
 * Titled Forms controls, built in code, that pair a caption with an input or a value. Inner views
 * are bound back to the control's own bindable properties through the Bound helper, with the
 * control as explicit source. The date, time and number editors derive from the titled entry and
 * convert between its Text and a typed value both ways. A value change writes formatted text, and
 * a Text change is parsed back; text that fails to parse keeps the previous value. A shared header
 * builder gives the entry and the switch cell the same title row, whose info and history icons are
 * bound to commands. The navigation bar adds a button for each command that is set.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace CalmeTor.Forms.Controls
{
    /// <summary>A value with its title above it, hidden without a value; with a command the value can be tapped.</summary>
    public class TitledLabel : StackLayout
    {
        /// <summary>
        /// Changes to Title and Text both run Update, which refreshes both labels and the
        /// visibility together.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(TitledLabel),
            propertyChanged: (b, o, n) => ((TitledLabel)b).Update());
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TitledLabel),
            propertyChanged: (b, o, n) => ((TitledLabel)b).Update());
        /// <summary>
        /// Only the command change touches the gesture recognizers.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TitledLabel),
            propertyChanged: (b, o, n) => ((TitledLabel)b).UpdateCommand());

        private readonly Label _title = new Label { TextColor = Color.Gray, FontSize = 12 };
        private readonly Label _text = new Label();
        private readonly TapGestureRecognizer _tap = new TapGestureRecognizer();

        public TitledLabel()
        {
            Spacing = 0;
            // The control starts hidden until a non-null Text arrives.
            IsVisible = false;
            Children.Add(_title);
            Children.Add(_text);
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        private void Update()
        {
            _title.Text = Title;
            _text.Text = Text;
            // A null Text hides the title as well. An empty string counts as a value and shows the
            // control with a blank line.
            IsVisible = Text != null;
        }

        private void UpdateCommand()
        {
            // The recognizer gets the new command even when it is null, so a stale command is
            // never left attached.
            _tap.Command = Command;
            // Removing before adding means repeated command changes never stack the same
            // recognizer twice. A null command leaves the label with no tap handling at all.
            GestureRecognizers.Remove(_tap);
            if (Command != null)
            {
                GestureRecognizers.Add(_tap);
            }
        }
    }

    /// <summary>A section of a page: an icon beside its content, with a separator below.</summary>
    public class PageSection : ContentView
    {
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(PageSection));
        public static readonly BindableProperty IconWidthProperty = BindableProperty.Create(nameof(IconWidth), typeof(GridLength), typeof(PageSection), GridLength.Auto);
        public static readonly BindableProperty ShowSeparatorProperty = BindableProperty.Create(nameof(ShowSeparator), typeof(bool), typeof(PageSection), true);
        /// <summary>
        /// Setting InnerContent replaces the whole Content of the section with that view.
        /// </summary>
        public static readonly BindableProperty InnerContentProperty = BindableProperty.Create(nameof(InnerContent), typeof(View), typeof(PageSection),
            propertyChanged: (b, o, n) => ((PageSection)b).Content = (View)n);

        public string Icon { get => (string)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public GridLength IconWidth { get => (GridLength)GetValue(IconWidthProperty); set => SetValue(IconWidthProperty, value); }
        public bool ShowSeparator { get => (bool)GetValue(ShowSeparatorProperty); set => SetValue(ShowSeparatorProperty, value); }
        public View InnerContent { get => (View)GetValue(InnerContentProperty); set => SetValue(InnerContentProperty, value); }
    }

    /// <summary>The header of a child page beside its master (on a tablet): its title and the buttons of the commands it is given.</summary>
    public class ChildViewNavigationBar : Grid
    {
        /// <summary>
        /// A Title change is written directly into the label; no binding is involved.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ChildViewNavigationBar),
            propertyChanged: (b, o, n) => ((ChildViewNavigationBar)b)._title.Text = (string)n);
        /// <summary>
        /// Each command property carries its button text. That text is also how its old button is
        /// found again, so the texts must stay distinct.
        /// </summary>
        public static readonly BindableProperty CancelCommandProperty = CommandProperty(nameof(CancelCommand), "Abbrechen");
        public static readonly BindableProperty SaveCommandProperty = CommandProperty(nameof(SaveCommand), "Speichern");
        public static readonly BindableProperty DoneCommandProperty = CommandProperty(nameof(DoneCommand), "Fertig");
        public static readonly BindableProperty PrintCommandProperty = CommandProperty(nameof(PrintCommand), "Drucken");
        public static readonly BindableProperty ShowPractitonerInfoCommandProperty = CommandProperty(nameof(ShowPractitonerInfoCommand), "Dokumentation teilen");
        public static readonly BindableProperty ShowBlobDataCommandProperty = CommandProperty(nameof(ShowBlobDataCommand), "Bilder und Dokumente");

        private readonly Label _title = new Label { FontSize = 24 };
        private readonly StackLayout _buttons = new StackLayout { Orientation = StackOrientation.Horizontal };

        public ChildViewNavigationBar()
        {
            // The bar is shown only on tablets. The idiom is read once at construction, so on
            // phones the bar stays hidden whatever commands are set.
            IsVisible = Device.Idiom == TargetIdiom.Tablet;
            // The title fills the star column, and the buttons take their natural width at the
            // right.
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Children.Add(_title, 0, 0);
            Children.Add(_buttons, 1, 0);
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ICommand CancelCommand { get => (ICommand)GetValue(CancelCommandProperty); set => SetValue(CancelCommandProperty, value); }
        public ICommand SaveCommand { get => (ICommand)GetValue(SaveCommandProperty); set => SetValue(SaveCommandProperty, value); }
        public ICommand DoneCommand { get => (ICommand)GetValue(DoneCommandProperty); set => SetValue(DoneCommandProperty, value); }
        public ICommand PrintCommand { get => (ICommand)GetValue(PrintCommandProperty); set => SetValue(PrintCommandProperty, value); }
        public ICommand ShowPractitonerInfoCommand { get => (ICommand)GetValue(ShowPractitonerInfoCommandProperty); set => SetValue(ShowPractitonerInfoCommandProperty, value); }
        public ICommand ShowBlobDataCommand { get => (ICommand)GetValue(ShowBlobDataCommandProperty); set => SetValue(ShowBlobDataCommandProperty, value); }

        /// <summary>A command of the bar: set, it shows as a button.</summary>
        private static BindableProperty CommandProperty(string name, string text)
            => BindableProperty.Create(name, typeof(ICommand), typeof(ChildViewNavigationBar), propertyChanged: (b, o, n) =>
            {
                // The button is looked up by its text, which ties it to the command property that
                // created it.
                var buttons = ((ChildViewNavigationBar)b)._buttons.Children;
                // The old button goes first, so replacing a command never leaves two buttons with
                // the same label.
                buttons.Remove(buttons.FirstOrDefault(v => v is Button button && button.Text == text));
                if (n != null)
                {
                    // New buttons go to the end. Their order therefore follows the order in which
                    // commands were set, not the order the properties are declared.
                    buttons.Add(new Button { Text = text, Command = (ICommand)n });
                }
            });
    }

    /// <summary>An entry with its title above it; a documentation field also shows its last value and, given their commands, its info and history buttons.</summary>
    public class TitledEntry : StackLayout
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(TitledEntry));
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TitledEntry), null, BindingMode.TwoWay);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(TitledEntry));
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(TitledEntry), Keyboard.Default);
        public static readonly BindableProperty LastValueProperty = BindableProperty.Create(nameof(LastValue), typeof(string), typeof(TitledEntry));
        public static readonly BindableProperty NoteProperty = BindableProperty.Create(nameof(Note), typeof(string), typeof(TitledEntry));
        public static readonly BindableProperty InfoButtonCommandProperty = BindableProperty.Create(nameof(InfoButtonCommand), typeof(ICommand), typeof(TitledEntry));
        public static readonly BindableProperty HistoryButtonCommandProperty = BindableProperty.Create(nameof(HistoryButtonCommand), typeof(ICommand), typeof(TitledEntry));

        /// <summary>
        /// The vertical order is title row, entry, note, then last value.
        /// </summary>
        public TitledEntry()
        {
            Spacing = 0;
            // The header binds by property name to this control, so its icons follow
            // InfoButtonCommand and HistoryButtonCommand.
            Children.Add(FieldHeader.Create(this, nameof(Title), nameof(InfoButtonCommand), nameof(HistoryButtonCommand)));
            // Text is two-way so typing updates Text, which the derived pickers watch. IsEnabled
            // is bound so that disabling the control also disables the entry.
            var entry = new Entry()
                .Bound(Entry.TextProperty, nameof(Text), this, BindingMode.TwoWay)
                .Bound(Entry.PlaceholderProperty, nameof(Placeholder), this)
                .Bound(Entry.KeyboardProperty, nameof(Keyboard), this)
                .Bound(IsEnabledProperty, nameof(IsEnabled), this);
            Children.Add(entry);
            Children.Add(new Label().Bound(Label.TextProperty, nameof(Note), this));
            // The last value line sits under the note.
            Children.Add(FieldHeader.LastValue(this, nameof(LastValue)));
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public string LastValue { get => (string)GetValue(LastValueProperty); set => SetValue(LastValueProperty, value); }
        public string Note { get => (string)GetValue(NoteProperty); set => SetValue(NoteProperty, value); }
        public ICommand InfoButtonCommand { get => (ICommand)GetValue(InfoButtonCommandProperty); set => SetValue(InfoButtonCommandProperty, value); }
        public ICommand HistoryButtonCommand { get => (ICommand)GetValue(HistoryButtonCommandProperty); set => SetValue(HistoryButtonCommandProperty, value); }
    }

    /// <summary>The title row of a documentation field with its info and history icons, and the line with its last value.</summary>
    internal static class FieldHeader
    {
        /// <summary>
        /// The title label and the two icons share a horizontal row; each piece binds to the given
        /// control under the given property paths.
        /// </summary>
        public static View Create(BindableObject control, string titlePath, string infoPath, string historyPath)
            => new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label { TextColor = Color.Gray, FontSize = 12 }.Bound(Label.TextProperty, titlePath, control),
                    Icon("ic_info_black_24dp.png", infoPath, control),
                    Icon("ic_history_black_24dp.png", historyPath, control),
                },
            };

        public static View LastValue(BindableObject control, string path)
        {
            var label = new Label { TextColor = Color.Gray, FontSize = 12 };
            // StringFormat prefixes the bound value, so LastValue "12" shows as "Zuletzt: 12".
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: "Zuletzt: {0}", source: control));
            return label;
        }

        /// <summary>An icon that runs its command when tapped; without a command it is hidden.</summary>
        private static View Icon(string source, string commandPath, BindableObject control)
        {
            // The tap and the visibility are both bound to the same command path. The visibility
            // passes through NotNullConverter.
            var tap = new TapGestureRecognizer().Bound(TapGestureRecognizer.CommandProperty, commandPath, control);
            var icon = new Image { Source = source }.Bound(VisualElement.IsVisibleProperty, commandPath, control, converter: Converters.Converters.NotNullConverter);
            icon.GestureRecognizers.Add(tap);
            return icon;
        }
    }

    /// <summary>A date that may stay empty, typed as day.month.year below its title.</summary>
    public class TitledNullableDatePicker : TitledEntry
    {
        /// <summary>
        /// A Date change writes its formatted text into Text, which the Text handler below parses
        /// back to the same date. Setting an equal value raises no change, so the loop ends.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(TitledNullableDatePicker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((TitledNullableDatePicker)b).Text = ((DateTime?)n)?.ToString(Format, CultureInfo.InvariantCulture));
        public static readonly BindableProperty IsNullableProperty = BindableProperty.Create(nameof(IsNullable), typeof(bool), typeof(TitledNullableDatePicker), false);
        public static readonly BindableProperty DefaultDateProperty = BindableProperty.Create(nameof(DefaultDate), typeof(DateTime?), typeof(TitledNullableDatePicker));
        /// <summary>
        /// A calculated date disables the control, and through the entry's IsEnabled binding the
        /// entry too, so its text can only come from Date.
        /// </summary>
        public static readonly BindableProperty IsCalculatedProperty = BindableProperty.Create(nameof(IsCalculated), typeof(bool), typeof(TitledNullableDatePicker), false,
            propertyChanged: (b, o, n) => ((TitledNullableDatePicker)b).IsEnabled = !(bool)n);

        /// <summary>
        /// Display and parsing share this format, so the text shown always parses back. Typed input
        /// needs two-digit days and months, and a single-digit day fails.
        /// </summary>
        private const string Format = "dd.MM.yyyy";

        public TitledNullableDatePicker()
        {
            Placeholder = "TT.MM.JJJJ";
            PropertyChanged += (s, e) =>
            {
                // Only Text changes are parsed; every other property change of the control passes
                // through this handler and is ignored.
                if (e.PropertyName != nameof(Text))
                {
                    return;
                }
                if (DateTime.TryParseExact(Text, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                {
                    // Any exactly matching date is taken as it stands.
                    Date = date;
                }
                else if (string.IsNullOrWhiteSpace(Text) && IsNullable)
                {
                    Date = null;
                }
            };
        }

        public DateTime? Date { get => (DateTime?)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public bool IsNullable { get => (bool)GetValue(IsNullableProperty); set => SetValue(IsNullableProperty, value); }
        public DateTime? DefaultDate { get => (DateTime?)GetValue(DefaultDateProperty); set => SetValue(DefaultDateProperty, value); }
        /// <summary>A calculated date is shown, not entered.</summary>
        public bool IsCalculated { get => (bool)GetValue(IsCalculatedProperty); set => SetValue(IsCalculatedProperty, value); }
    }

    /// <summary>A time of day that may stay empty, typed as hours:minutes below its title.</summary>
    public class TitledNullableTimePicker : TitledEntry
    {
        /// <summary>
        /// The property is named TimeSpan, which hides the System type inside this class; that is
        /// why parsing below spells out System.TimeSpan.
        /// </summary>
        public static readonly BindableProperty TimeSpanProperty = BindableProperty.Create(nameof(TimeSpan), typeof(TimeSpan?), typeof(TitledNullableTimePicker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((TitledNullableTimePicker)b).Text = ((TimeSpan?)n)?.ToString(Format, CultureInfo.InvariantCulture));

        /// <summary>
        /// Hours are written with two digits and a colon before the minutes.
        /// </summary>
        private const string Format = @"hh\:mm";

        public TitledNullableTimePicker()
        {
            Placeholder = "HH:MM";
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(Text))
                {
                    return;
                }
                // There is no range check beyond the format itself. Text that fails to parse keeps
                // the previous value.
                if (System.TimeSpan.TryParseExact(Text, Format, CultureInfo.InvariantCulture, out var time))
                {
                    TimeSpan = time;
                }
                else if (string.IsNullOrWhiteSpace(Text))
                {
                    TimeSpan = null;
                }
            };
        }

        public TimeSpan? TimeSpan { get => (TimeSpan?)GetValue(TimeSpanProperty); set => SetValue(TimeSpanProperty, value); }
    }

    /// <summary>A yes/no documentation field: its switch beside its title, with info and history icons.</summary>
    public class TitledSwitchCell : ViewCell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TitledSwitchCell));
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(TitledSwitchCell), false, BindingMode.TwoWay);
        public static readonly BindableProperty InfoButtonCommandProperty = BindableProperty.Create(nameof(InfoButtonCommand), typeof(ICommand), typeof(TitledSwitchCell));
        public static readonly BindableProperty HistoryButtonCommandProperty = BindableProperty.Create(nameof(HistoryButtonCommand), typeof(ICommand), typeof(TitledSwitchCell));

        public TitledSwitchCell()
        {
            // The switch sits under the shared header row, which uses Text as its title.
            View = new StackLayout
            {
                Children =
                {
                    FieldHeader.Create(this, nameof(Text), nameof(InfoButtonCommand), nameof(HistoryButtonCommand)),
                    new Switch().Bound(Switch.IsToggledProperty, nameof(IsToggled), this, BindingMode.TwoWay),
                },
            };
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
        public ICommand InfoButtonCommand { get => (ICommand)GetValue(InfoButtonCommandProperty); set => SetValue(InfoButtonCommandProperty, value); }
        public ICommand HistoryButtonCommand { get => (ICommand)GetValue(HistoryButtonCommandProperty); set => SetValue(HistoryButtonCommandProperty, value); }
    }

    /// <summary>A whole number between a minimum and a maximum below its title; it may stay empty when nullable.</summary>
    public class TitledNumberPicker : TitledEntry
    {
        /// <summary>
        /// A Number change is written back as invariant text. For example, typing "05" with Digits
        /// 2 sets Number to 5, which rewrites Text to "5".
        /// </summary>
        public static readonly BindableProperty NumberProperty = BindableProperty.Create(nameof(Number), typeof(int?), typeof(TitledNumberPicker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((TitledNumberPicker)b).Text = ((int?)n)?.ToString(CultureInfo.InvariantCulture));
        public static readonly BindableProperty MinimumNumberProperty = BindableProperty.Create(nameof(MinimumNumber), typeof(int), typeof(TitledNumberPicker), 0);
        /// <summary>
        /// The defaults are a range from 0 to int.MaxValue and Digits 1. Together they accept only
        /// single digits 0 to 9 until Digits is raised.
        /// </summary>
        public static readonly BindableProperty MaximumNumberProperty = BindableProperty.Create(nameof(MaximumNumber), typeof(int), typeof(TitledNumberPicker), int.MaxValue);
        public static readonly BindableProperty DigitsProperty = BindableProperty.Create(nameof(Digits), typeof(int), typeof(TitledNumberPicker), 1);
        public static readonly BindableProperty IsNullableProperty = BindableProperty.Create(nameof(IsNullable), typeof(bool), typeof(TitledNumberPicker), false);

        public TitledNumberPicker()
        {
            Keyboard = Keyboard.Numeric;
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(Text))
                {
                    return;
                }
                // NumberStyles.None rejects signs, spaces and separators, so negatives can never
                // be typed. The length check counts characters, not value. With Digits 3 and a
                // range of 0 to 200, "150" is taken, while "250" and "0150" leave Number
                // unchanged.
                if (int.TryParse(Text, NumberStyles.None, CultureInfo.InvariantCulture, out var number) && number >= MinimumNumber && number <= MaximumNumber
                    && Text.Length <= Digits)
                {
                    Number = number;
                }
                else if (string.IsNullOrWhiteSpace(Text) && IsNullable)
                {
                    Number = null;
                }
            };
        }

        public int? Number { get => (int?)GetValue(NumberProperty); set => SetValue(NumberProperty, value); }
        public int MinimumNumber { get => (int)GetValue(MinimumNumberProperty); set => SetValue(MinimumNumberProperty, value); }
        public int MaximumNumber { get => (int)GetValue(MaximumNumberProperty); set => SetValue(MaximumNumberProperty, value); }
        public int Digits { get => (int)GetValue(DigitsProperty); set => SetValue(DigitsProperty, value); }
        public bool IsNullable { get => (bool)GetValue(IsNullableProperty); set => SetValue(IsNullableProperty, value); }
    }

    /// <summary>A choice from a list below its title.</summary>
    public class TitledPicker : StackLayout
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(TitledPicker));
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(System.Collections.IList), typeof(TitledPicker));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(TitledPicker), null, BindingMode.TwoWay);

        public TitledPicker()
        {
            Spacing = 0;
            // The caption uses the same gray, size-12 style as the shared field header.
            Children.Add(new Label { TextColor = Color.Gray, FontSize = 12 }.Bound(Label.TextProperty, nameof(Title), this));
            // The picker's selection is two-way, so a choice flows back out through SelectedItem.
            Children.Add(new Picker()
                .Bound(Picker.ItemsSourceProperty, nameof(ItemsSource), this)
                .Bound(Picker.SelectedItemProperty, nameof(SelectedItem), this, BindingMode.TwoWay));
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public System.Collections.IList ItemsSource { get => (System.Collections.IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    }

    /// <summary>
    /// Bound returns the same view, so several bindings can be chained inside a collection
    /// initializer.
    /// </summary>
    internal static class BindingExtensions
    {
        /// <summary>Binds a property of an inner view to a property of its control.</summary>
        public static T Bound<T>(this T view, BindableProperty property, string path, object source, BindingMode mode = BindingMode.OneWay, IValueConverter converter = null)
            where T : BindableObject
        {
            // The source is set explicitly because inner views inherit the page's BindingContext.
            // Without it the path would resolve against the view model instead of the control.
            view.SetBinding(property, new Binding(path, mode, converter, source: source));
            return view;
        }
    }
}
