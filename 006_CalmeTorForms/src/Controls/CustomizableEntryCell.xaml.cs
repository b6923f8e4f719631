/*
 * Implements a Xamarin.Forms table cell with a label, a text entry, an optional image button,
 * info, history and statistics buttons, and a drop-down list of suggestions. Each bindable
 * property copies its value into a named control from the XAML through a static change callback.
 * Command properties subscribe to CanExecuteChanged, and one shared handler enables or dims the
 * matching button. Typing in the entry writes the text back to Text, filters SuggestionList by
 * prefix minus the names read from the blacklist file, and sizes the list to at most three 20-unit
 * rows. Tapping a suggestion fills the entry, and a row's image button adds that suggestion to the
 * blacklist.
 */
using CalmeTor.Forms.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomizableEntryCell : ViewCell, ILabelSizableCell
    {
        /// <summary>
        /// Each property below forwards its value to a control created by InitializeComponent
        /// through its propertyChanged callback. Most callbacks return early when the target
        /// control is still null, so values set before the XAML loads are not forwarded by them.
        /// </summary>
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create ("Keyboard", typeof (Keyboard), typeof (CustomizableEntryCell),
        propertyChanged: OnKeyboardChanged, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty LabelProperty = BindableProperty.Create ("Label", typeof (string), typeof (CustomizableEntryCell),
        propertyChanged: OnLabelChanged, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty LabelColorProperty = BindableProperty.Create ("LabelColor", typeof (Color), typeof (CustomizableEntryCell), default(Color),
        propertyChanged: OnLabelColorChanged, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create ("Placeholder", typeof (string), typeof (CustomizableEntryCell),
        propertyChanged: OnPlaceholderChanged, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Text is the only TwoWay property here, so edits typed into the entry reach the bound
        /// source through SearchBar_OnTextChanged.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create ("Text", typeof (string), typeof (CustomizableEntryCell),
        propertyChanged: OnTextChanged, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// LastValue has no change callback and touches no control, so it is only stored for
        /// bindings to read.
        /// </summary>
        public static readonly BindableProperty LastValueProperty = BindableProperty.Create("LastValue", typeof(string), typeof(CustomizableEntryCell),
            defaultBindingMode: BindingMode.OneWay);


        public static readonly BindableProperty XAlignProperty = BindableProperty.Create ("XAlign", typeof (TextAlignment), typeof (CustomizableEntryCell), TextAlignment.Start,
        propertyChanged: OnXAlignChanged, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// This field holds the same BindableProperty object as XAlignProperty, so both names read
        /// and write one stored value, just as the HorizontalTextAlignment wrapper forwards to
        /// XAlign.
        /// </summary>
        public static readonly BindableProperty HorizontalTextAlignmentProperty = XAlignProperty;

        public static readonly BindableProperty IconProperty = BindableProperty.Create ("Icon", typeof (ImageSource), typeof (CustomizableEntryCell),
        propertyChanged: OnIconChanged, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty StackLayoutOrientationProperty = BindableProperty.Create ("StackLayoutOrientation", typeof (StackOrientation), typeof (CustomizableEntryCell), StackOrientation.Horizontal,
        propertyChanged: OnStackLayoutOrientationChanged, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The default of 32 is used for both the width and the height of the image, because
        /// OnButtonSizeChanged sets the two to the same value.
        /// </summary>
        public static readonly BindableProperty ButtonSizeProperty = BindableProperty.Create ("ButtonSize", typeof (double), typeof (CustomizableEntryCell), 32.0d,
        propertyChanged: OnButtonSizeChanged, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ButtonCommandProperty = BindableProperty.Create ("ButtonCommand", typeof (ICommand), typeof (CustomizableEntryCell),
        propertyChanged: OnButtonCommandChanged, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty InfoButtonCommandProperty = BindableProperty.Create("InfoButtonCommand", typeof(ICommand), typeof(CustomizableEntryCell),
        propertyChanged: OnInfoButtonCommandChanged, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty HistoryButtonCommandProperty = BindableProperty.Create("HistoryButtonCommand", typeof(ICommand), typeof(CustomizableEntryCell),
        propertyChanged: OnHistoryButtonCommandChanged, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty StatisticsButtonCommandProperty = BindableProperty.Create("StatisticsButtonCommand", typeof(ICommand), typeof(CustomizableEntryCell),
            propertyChanged: OnStatisticsButtonCommandChanged, defaultBindingMode: BindingMode.OneWay);


        /// <summary>
        /// SuggestionList has no callback because it is read again on every text change, so a new
        /// list takes effect at the next keystroke.
        /// </summary>
        public static readonly BindableProperty SuggestionListProperty = BindableProperty.Create("SuggestionList",
             typeof(IEnumerable<string>), typeof(CustomizableEntryCell), defaultBindingMode: BindingMode.OneWay);

        public Keyboard Keyboard
        {
            get { return (Keyboard)GetValue(KeyboardProperty); }
            set { SetValue(KeyboardProperty, value); }
        }

        public string Label
        {
            get { return (string)this.GetValue(LabelProperty); }
            set { this.SetValue(LabelProperty, value); }
        }

        public Color LabelColor
        {
            get { return (Color)this.GetValue(LabelColorProperty); }
            set { this.SetValue(LabelColorProperty, value); }
        }

        public string Placeholder
        {
            get { return (string)this.GetValue(PlaceholderProperty); }
            set { this.SetValue(PlaceholderProperty, value); }
        }

        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        public string LastValue
        {
            get { return (string) this.GetValue (LastValueProperty); }
            set { this.SetValue (LastValueProperty, value); }
        }

        public TextAlignment XAlign
        {
            get { return (TextAlignment)this.GetValue(XAlignProperty); }
            set { this.SetValue(XAlignProperty, value); }
        }

        public TextAlignment HorizontalTextAlignment
        {
            get { return this.XAlign; }
            set { this.XAlign = value; }
        }

        public ImageSource Icon
        {
            get { return (ImageSource)this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        public StackOrientation StackLayoutOrientation
        {
            get { return (StackOrientation)this.GetValue(StackLayoutOrientationProperty); }
            set { this.SetValue(StackLayoutOrientationProperty, value); }
        }

        public double ButtonSize
        {
            get { return (double)this.GetValue(ButtonSizeProperty); }
            set { this.SetValue(ButtonSizeProperty, value); }
        }

        public ICommand ButtonCommand
        {
            get { return (ICommand)this.GetValue(ButtonCommandProperty); }
            set { this.SetValue(ButtonCommandProperty, value); }
        }

        public ICommand InfoButtonCommand
        {
            get { return (ICommand)this.GetValue(InfoButtonCommandProperty); }
            set { this.SetValue(InfoButtonCommandProperty, value); }
        }

        public ICommand HistoryButtonCommand
        {
            get { return (ICommand)this.GetValue(HistoryButtonCommandProperty); }
            set { this.SetValue(HistoryButtonCommandProperty, value); }
        }

        public ICommand StatisticsButtonCommand
        {
            get { return (ICommand)this.GetValue(StatisticsButtonCommandProperty); }
            set { this.SetValue(StatisticsButtonCommandProperty, value); }
        }

        /// <summary>
        /// These protected accessors give subclasses the controls generated from the XAML without
        /// exposing the internal field names.
        /// </summary>
        protected Entry Entry { get { return this.EntryControlInternal; } }

        protected Label LabelControl { get { return this.LabelControlInternal; } }

        protected StackLayout Button { get { return this.ButtonControlInternal; } }

        protected Image Image { get { return this.ImageControlInternal; } }

        /// <summary>
        /// Setting the label width also resizes the entry to fill the rest of the stack layout's
        /// current width, for example 300 wide with 10 padding on each side, a visible 32-wide
        /// button and a 100-wide label gives 300 - 20 - 32 - 100 = 148 for the entry.
        /// </summary>
        public double LabelWidth
        {
            get { return LabelControlInternal.WidthRequest; }
            set
            {
                LabelControlInternal.WidthRequest = value;
                // A hidden button, meaning no Icon is set, takes no space from the entry.
                double buttonWidth = ButtonControlInternal.IsVisible ? ButtonControlInternal.Width : 0.0d;
                double padding = StackLayout.Padding.HorizontalThickness;
                EntryControlInternal.WidthRequest = StackLayout.Width - padding - 0.0d - buttonWidth - value;
            }
        }

        private static void OnKeyboardChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (!(bindable is CustomizableEntryCell cell))
            {
                return;
            }
            cell.EntryControlInternal.Keyboard = (Keyboard)newvalue;
        }

        private static void OnLabelChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (!(bindable is CustomizableEntryCell cell) || (cell.LabelControlInternal == null))
            {
                return;
            }
            cell.LabelControlInternal.Text = (string)newvalue;
        }

        private static void OnLabelColorChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (!(bindable is CustomizableEntryCell cell) || (cell.LabelControlInternal == null))
            {
                return;
            }
            cell.LabelControlInternal.TextColor = (Color)newvalue;
        }

        private static void OnPlaceholderChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (!(bindable is CustomizableEntryCell cell) || (cell.EntryControlInternal == null))
            {
                return;
            }
            cell.EntryControlInternal.Placeholder = (string)newvalue;
        }

        private static void OnTextChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (!(bindable is CustomizableEntryCell cell) || (cell.EntryControlInternal == null))
            {
                return;
            }
            // Assigning the entry raises its TextChanged event, which reaches
            // SearchBar_OnTextChanged and reruns the suggestion filter for the new value.
            cell.EntryControlInternal.Text = (string)newvalue;
            cell.Text = cell.EntryControlInternal.Text;
        }

        private static void OnXAlignChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
        }

        private static void OnIconChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (!(bindable is CustomizableEntryCell cell) || (cell.ImageControlInternal == null))
            {
                return;
            }
            // The image and its container stay in step: the container is shown only while an icon
            // is set.
            cell.ImageControlInternal.Source = (ImageSource)newvalue;
            cell.ButtonControlInternal.IsVisible = (newvalue != null);
        }

        private static void OnStackLayoutOrientationChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (!(bindable is CustomizableEntryCell cell))
            {
                return;
            }
            _ = cell?.StackLayout;
        }

        private static void OnButtonSizeChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (!(bindable is CustomizableEntryCell cell) || (cell.ImageControlInternal == null))
            {
                return;
            }
            // The image is kept square, with width and height both equal to ButtonSize.
            cell.ImageControlInternal.WidthRequest = (double)newvalue;
            cell.ImageControlInternal.HeightRequest = (double)newvalue;
        }

        /// <summary>
        /// Every command callback follows the same steps: it unsubscribes from the old command,
        /// subscribes to the new one, and then calls the handler once. That call makes the button
        /// reflect the current CanExecute result without waiting for an event. When the same
        /// instance is assigned again, the callback returns early, so no second subscription is
        /// added.
        /// </summary>
        private static void OnButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (!(bindable is CustomizableEntryCell cell) || (cell.ButtonControlInternal == null) || (oldvalue == newvalue))
            {
                return;
            }
            if (((ICommand)oldvalue) != null)
            {
                ((ICommand)oldvalue).CanExecuteChanged -= new EventHandler(cell.OnCanExecuteChanged);
            }
            if (((ICommand)newvalue) == null)
            {
                return;
            }
            ((ICommand)newvalue).CanExecuteChanged += new EventHandler(cell.OnCanExecuteChanged);
            // The command itself is passed as sender because OnCanExecuteChanged uses the sender
            // to decide which button to update, and it never reads the event args.
            cell.OnCanExecuteChanged(newvalue, null);
        }

        private static void OnInfoButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (!(bindable is CustomizableEntryCell cell) || (cell.InfoButtonControlInternal == null) || (oldvalue == newvalue))
            {
                return;
            }
            if (((ICommand)oldvalue) != null)
            {
                ((ICommand)oldvalue).CanExecuteChanged -= new EventHandler(cell.OnCanExecuteChanged);
            }
            // Unlike the main button, whose visibility comes from Icon, each of these buttons is
            // visible only while a command is bound to it.
            cell.InfoButtonControlInternal.IsVisible = (newvalue != null);
            if (((ICommand)newvalue) == null)
            {
                return;
            }
            ((ICommand)newvalue).CanExecuteChanged += new EventHandler(cell.OnCanExecuteChanged);
            cell.OnCanExecuteChanged(newvalue, null);
        }

        private static void OnHistoryButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (!(bindable is CustomizableEntryCell cell) || (cell.HistoryButtonControlInternal == null) || (oldvalue == newvalue))
            {
                return;
            }
            if (((ICommand)oldvalue) != null)
            {
                ((ICommand)oldvalue).CanExecuteChanged -= new EventHandler(cell.OnCanExecuteChanged);
            }
            cell.HistoryButtonControlInternal.IsVisible = (newvalue != null);
            if (((ICommand)newvalue) == null)
            {
                return;
            }
            ((ICommand)newvalue).CanExecuteChanged += new EventHandler(cell.OnCanExecuteChanged);
            cell.OnCanExecuteChanged(newvalue, null);
        }

        private static void OnStatisticsButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (!(bindable is CustomizableEntryCell cell) || (cell.StatisticsButtonControlInternal == null) || oldvalue == newvalue)
            {
                return;
            }
            if (((ICommand)oldvalue) != null)
            {
                ((ICommand)oldvalue).CanExecuteChanged -= new EventHandler(cell.OnCanExecuteChanged);
            }
            cell.StatisticsButtonControlInternal.IsVisible = newvalue != null;
            if (((ICommand)newvalue) == null)
            {
                return;
            }
            ((ICommand)newvalue).CanExecuteChanged += new EventHandler(cell.OnCanExecuteChanged);
            cell.OnCanExecuteChanged(newvalue, null);
        }


        /// <summary>
        /// All four command subscriptions share this handler. It finds the button by comparing the
        /// sender with the current command properties in this order: Info, History, Statistics,
        /// then the main button as a fallback. If one command instance is bound to two properties,
        /// only the first match in that order is updated. A disabled button is also faded to 25%
        /// opacity.
        /// </summary>
        private void OnCanExecuteChanged(object sender, EventArgs eventArgs)
        {
            var command = (ICommand)sender;
            var isEnabled = command.CanExecute(null);
            VisualElement button = command == InfoButtonCommand ? InfoButtonControlInternal : command == HistoryButtonCommand ? HistoryButtonControlInternal
                : command == StatisticsButtonCommand ? StatisticsButtonControlInternal : ButtonControlInternal;
            button.IsEnabled = isEnabled;
            button.Opacity = isEnabled ? 1.0d : 0.25d;
        }

        /// <summary>
        /// Focusing the entry lets a tap anywhere on its container start editing.
        /// </summary>
        protected void OnEntryContainerTapped(object sender, EventArgs e)
        {
            this.EntryControlInternal.Focus();
        }

        public IEnumerable<string> SuggestionList
        {
            get => (IEnumerable<string>)GetValue(SuggestionListProperty);
            set => SetValue(SuggestionListProperty, value);
        }

        /// <summary>
        /// MioList is the one collection shown by the suggestion list. It is filled in place and
        /// never replaced, so the ItemsSource always points to the same instance.
        /// </summary>
        private ObservableCollection<string> MioList { get; } = new ObservableCollection<string>();

        public CustomizableEntryCell()
        {
            InitializeComponent();
            // The suggestion list starts collapsed. The TextChanged handler can only be attached
            // after InitializeComponent has created the entry.
            MioSuggestListView.HeightRequest = 0;
            EntryControlInternal.TextChanged += SearchBar_OnTextChanged;
        }

        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Keyboard edits are copied into Text here so the TwoWay binding sees them.
            Text = EntryControlInternal.Text;
            // Blank input or a missing list collapses the drop-down to zero height. It leaves
            // IsVisible and the earlier contents of MioList as they are.
            if (string.IsNullOrWhiteSpace(e.NewTextValue) || SuggestionList == null)
            {
                MioSuggestListView.HeightRequest = 0;
                return; 
            }
            // The filter matches by prefix, ignoring case, then removes every string returned for
            // the blacklist file. Except also removes duplicates, so input "ca" against {"Cat",
            // "car", "dog", "Cat"} with "car" blacklisted gives {"Cat"}. The blacklist is read
            // again on every keystroke.
            var results = (from item in SuggestionList select item into entries where entries.StartsWith(e.NewTextValue, StringComparison.InvariantCultureIgnoreCase) select entries)?.Except(FileExtention.ReadFromGivenPath("BlackListofSuggesstionList.txt"))?.ToList();
            if (results != null)
            {
                // With no matches the list is collapsed, but MioList still holds the previous
                // results.
                if (!results.Any())
                {
                    MioSuggestListView.HeightRequest = 0;
                    return;
                }
                // The collection is cleared and refilled rather than replaced, so the bound
                // ListView keeps watching the same ObservableCollection.
                MioList.Clear();
                foreach (var result in results)
                {
                    MioList.Add(result);
                }
            }
            SetSuggestionListHeight();
        }

        /// <summary>
        /// The height grows by 20 per item and is capped at 60: 0 items give 0, 1 gives 20, 2 give
        /// 40, and 3 or more give 60 with the rest scrolled. Only the non-empty branches set
        /// IsVisible, so a list hidden by a tap becomes visible again as soon as it has items.
        /// </summary>
        private void SetSuggestionListHeight()
        {
            MioSuggestListView.BeginRefresh();
            if (!MioList.Any())
            {
                MioSuggestListView.HeightRequest = 0;
            }
            else if(MioList.Count < 3)
            {
                MioSuggestListView.HeightRequest = MioList.Count() * 20;
                MioSuggestListView.IsVisible = true;
            }
            else
            { 
                MioSuggestListView.HeightRequest = 60;
                MioSuggestListView.IsVisible = true;
            }
            MioSuggestListView.ItemsSource = MioList;
            MioSuggestListView.EndRefresh();
        }

        /// <summary>
        /// The tapped string goes into the entry first, which raises TextChanged and may resize and
        /// show the list again. The two lines after it run afterwards, so the list always ends up
        /// collapsed and hidden once a suggestion is picked.
        /// </summary>
        private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var data = e.Item as string;
            EntryControlInternal.Text = data;
            MioSuggestListView.HeightRequest = 0;
            MioSuggestListView.IsVisible = false;
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Each suggestion row has a remove button whose BindingContext is the suggestion string.
        /// The string is removed from the shown list and passed to FileExtention.WriteToGivenPath
        /// with the same file name that the filter reads, so later filtering leaves it out. The
        /// list height is then recomputed for the smaller list.
        /// </summary>
        private void ImageButton_OnClicked(object sender, EventArgs e)
        {
            var selectedText = (sender as ImageButton)?.BindingContext;
            if (selectedText == null)
                return;
            MioList.Remove(selectedText.ToString());
            FileExtention.WriteToGivenPath(selectedText.ToString(), "BlackListofSuggesstionList.txt");
            SetSuggestionListHeight();
        }
    }

}
