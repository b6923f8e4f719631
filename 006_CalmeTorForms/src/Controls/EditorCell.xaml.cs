/*
 * A Xamarin.Forms ViewCell pairs a label with a multi-line Editor and a suggestion list whose
 * entries are looked up as the user types. Bindable properties are copied into the XAML-named
 * controls by static propertyChanged callbacks, which return early while those controls are still
 * null. Each editor change writes Text back, then filters SuggestionList by prefix and drops
 * entries read from a blacklist file. The matches fill MioList, which MioSuggestListView shows at
 * a height set by how many there are. Tapping a match puts it in the editor, and the row's image
 * button removes it and passes it to the blacklist file.
 */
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
    public partial class EditorCell : ViewCell
    {
        /// <summary>
        /// Lines sets the editor height in whole lines; OnLinesChanged turns it into pixel heights
        /// using the per-platform constants below.
        /// </summary>
        public static readonly BindableProperty LinesProperty = BindableProperty.Create("Lines", typeof(int), typeof(EditorCell), default(int), propertyChanged: OnLinesChanged);

        public int Lines
        {
            get { return (int)GetValue(LinesProperty); }
            set { SetValue(LinesProperty, value); }
        }
        /// <summary>
        /// Height of one text line per platform; any platform other than Android or iOS throws, as
        /// do the two base heights below.
        /// </summary>
        public double HeightPerLine
        {
            get
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.Android: return 21.6;
                    case Device.iOS: return 14;
                    default: throw new NotImplementedException();
                }
            }
        }
        /// <summary>
        /// Fixed part of the cell height added to the editor's requested height in OnLinesChanged.
        /// </summary>
        public double CellBaseHeight
        {
            get
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.Android: return 34;
                    case Device.iOS: return 36;
                    default: throw new NotImplementedException();
                }
            }
        }
        /// <summary>
        /// Editor height with zero lines, added after multiplying Lines by HeightPerLine.
        /// </summary>
        public double EditorBaseHeight
        {
            get
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.Android: return 24;
                    case Device.iOS: return 16;
                    default: throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Two-way, so typing in the editor flows back to the bound source through
        /// SearchBar_OnTextChanged.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(EditorCell), null, propertyChanged: OnTextChanged, defaultBindingMode: BindingMode.TwoWay);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly BindableProperty LabelProperty = BindableProperty.Create("Label", typeof(string), typeof(EditorCell), null, propertyChanged: OnLabelChanged);

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public static readonly BindableProperty LastValueProperty = BindableProperty.Create("LastValue", typeof(string), typeof(EditorCell), null);

        public string LastValue
        {
            get { return (string)GetValue(LastValueProperty); }
            set { SetValue(LastValueProperty, value); }
        }

        /// <summary>
        /// Forwarded unchanged to Editor.AutoSize by OnAutoSizeChanged.
        /// </summary>
        public static readonly BindableProperty AutoSizeProperty = BindableProperty.Create("AutoSize", typeof(EditorAutoSizeOption), typeof(EditorCell), EditorAutoSizeOption.Disabled, propertyChanged: OnAutoSizeChanged);

        public EditorAutoSizeOption AutoSize
        {
            get { return (EditorAutoSizeOption)GetValue(AutoSizeProperty); }
            set { SetValue(AutoSizeProperty, value); }
        }

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string),
            typeof(EditorCell), null, BindingMode.OneWay, propertyChanged: OnPlaceholderChanged);

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        /// <summary>
        /// A null command hides the info button and a non-null one shows it; see
        /// OnInfoButtonCommandChanged.
        /// </summary>
        public static readonly BindableProperty InfoButtonCommandProperty =
           BindableProperty.Create(
               nameof(InfoButtonCommand),
               typeof(ICommand),
               typeof(EditorCell), null,
               propertyChanged: OnInfoButtonCommandChanged);

        public ICommand InfoButtonCommand
        {
            get { return (ICommand)GetValue(InfoButtonCommandProperty); }
            set { SetValue(InfoButtonCommandProperty, value); }
        }

        public static readonly BindableProperty SuggestionListProperty =
          BindableProperty.Create(
              nameof(SuggestionList),
              typeof(IEnumerable<string>),
              typeof(EditorCell), null);

        public IEnumerable<string> SuggestionList
        {
            get { return (IEnumerable<string>)GetValue(SuggestionListProperty); }
            set
            {
                SetValue(SuggestionListProperty, value);
            }
        }

        public static readonly BindableProperty HistoryButtonCommandProperty =
         BindableProperty.Create(
             nameof(HistoryButtonCommand),
             typeof(ICommand),
             typeof(EditorCell), null, propertyChanged: OnHistoryButtonCommandChanged);

        public ICommand HistoryButtonCommand
        {
            get { return (ICommand)GetValue(HistoryButtonCommandProperty); }
            set { SetValue(HistoryButtonCommandProperty, value); }
        }

        /// <summary>
        /// Resizes the editor and then the cell; the editor height must be set first because the
        /// cell height is computed from it.
        /// </summary>
        static void OnLinesChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var sourceClass = bindable as EditorCell;
            if (sourceClass?.Editor == null) return;
            // Example: Lines = 3 on Android gives 3 * 21.6 + 24 = 88.8; on iOS it gives 3 * 14 +
            // 16 = 58.
            sourceClass.Editor.HeightRequest = (int)newvalue * sourceClass.HeightPerLine + sourceClass.EditorBaseHeight;
            // Continuing the example, the cell becomes 34 + 88.8 = 122.8 on Android or 36 + 58 =
            // 94 on iOS.
            sourceClass.Height = sourceClass.CellBaseHeight + sourceClass.Editor.HeightRequest;

            sourceClass.Height += 0;
        }

        /// <summary>
        /// Copies the bound text into the editor; the editor's own changes come back through
        /// SearchBar_OnTextChanged.
        /// </summary>
        static void OnTextChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var sourceClass = bindable as EditorCell;
            if (sourceClass?.Editor == null) return;
            sourceClass.Editor.Text = (string)newvalue;
        }

        static void OnLabelChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var sourceClass = bindable as EditorCell;
            if (sourceClass?.LabelControl == null) return;
            sourceClass.LabelControl.Text = (string)newvalue;
        }

        static void OnAutoSizeChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var sourceClass = bindable as EditorCell;
            if (sourceClass?.Editor == null) return;
            sourceClass.Editor.AutoSize = (EditorAutoSizeOption)newvalue;
        }

        static void OnPlaceholderChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var sourceClass = bindable as EditorCell;
            if (sourceClass?.Editor == null) return;
            sourceClass.Editor.Placeholder = (string)newvalue;
        }

        /// <summary>
        /// Shows the history button only while a command is bound.
        /// </summary>
        static void OnHistoryButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var sourceClass = bindable as EditorCell;
            // The equality check compares references, so it skips the update only when the same
            // command object (or null twice) is assigned.
            if (sourceClass?.HistoryButtonControlInternal == null || oldvalue == newvalue) return;

            sourceClass.HistoryButtonControlInternal.IsVisible = newvalue != null;
        }

        static void OnInfoButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var sourceClass = bindable as EditorCell;
            if (sourceClass?.InfoButtonControlInternal == null || oldvalue == newvalue) return;

            sourceClass.InfoButtonControlInternal.IsVisible = newvalue != null;
        }

        /// <summary>
        /// Backing collection for the suggestion list; it is refilled in place so the ListView
        /// keeps the same ItemsSource instance.
        /// </summary>
        private ObservableCollection<string> MioList { get; } = new ObservableCollection<string>();
        public EditorCell()
        {
            InitializeComponent();
            // Starts with the suggestion list collapsed until the first non-blank text produces
            // matches.
            MioSuggestListView.HeightRequest = 0;
            Editor.TextChanged += SearchBar_OnTextChanged;
        }

        /// <summary>
        /// Runs on every editor text change: syncs Text, then rebuilds the suggestions or collapses
        /// the list.
        /// </summary>
        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Assigning Text runs OnTextChanged, which writes this same string back into the
            // editor.
            Text = Editor.Text;
            // Blank text or no SuggestionList collapses the list without clearing MioList, so
            // stale entries stay bound but take zero height.
            if (String.IsNullOrWhiteSpace(e.NewTextValue) || SuggestionList == null)
            {
                MioSuggestListView.HeightRequest = 0;
                return;
            }

            // Prefix match ignoring case with the invariant culture; for input "ab", "Abc" and
            // "abd" match but "cab" does not.
            var list = SuggestionList?.Select(item => item).Where(entries => entries.StartsWith(e.NewTextValue, StringComparison.InvariantCultureIgnoreCase));


            // Except also removes duplicates, so each remaining suggestion appears once.
            var suggestions = list?.Except(FileExtention.ReadFromGivenPath("BlackListofSuggesstionList.txt"));

            if (!suggestions.Any())
            {
                MioSuggestListView.HeightRequest = 0;
                return;
            }

            // Cleared and refilled only when there is at least one match.
            MioList.Clear();
            foreach (var item in suggestions)
            {
                MioList.Add(item);
            }

            SetSuggestionListHeight();
        }

        /// <summary>
        /// Sizes the list at 25 per row up to three rows, then holds at 75 so longer lists scroll.
        /// </summary>
        void SetSuggestionListHeight()
        {
            MioSuggestListView.BeginRefresh();
            // Reached with an empty list after the last suggestion is removed by
            // ImageButton_OnClicked.
            if (!MioList.Any())
            {
                MioSuggestListView.HeightRequest = 0;
            }
            else if (MioList.Count < 3)
            {
                // Example: two suggestions give 2 * 25 = 50.
                MioSuggestListView.HeightRequest = MioList.Count() * 25;
            }
            else
            {
                // Three or more suggestions share the fixed 75 height.
                MioSuggestListView.HeightRequest = 75;
            }

            MioSuggestListView.IsVisible = true;
            MioSuggestListView.ItemsSource = MioList;
            MioSuggestListView.EndRefresh();
        }

        /// <summary>
        /// Copies the tapped suggestion into the editor and hides the list; setting Editor.Text
        /// also fires SearchBar_OnTextChanged, which can rebuild the list.
        /// </summary>
        private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            string selectedItem = (e.Item as string);
            // Clearing SelectedItem afterwards lets the same row be tapped again.
            Editor.Text = selectedItem;
            MioSuggestListView.HeightRequest = 0;
            MioSuggestListView.IsVisible = false;
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Each suggestion row carries its string as BindingContext; the button removes that string
        /// from the current list and records it in the blacklist.
        /// </summary>
        private void ImageButton_OnClicked(object sender, EventArgs e)
        {
            var name = (sender as ImageButton)?.BindingContext;
            if (name == null)
            {
                return;
            }

            // Removal affects only the current MioList; later typing filters against the blacklist
            // file instead.
            MioList.Remove(name.ToString());
            // Same file path that SearchBar_OnTextChanged reads, so the removed entry is excluded
            // from later suggestions.
            name.ToString().WriteToGivenPath("BlackListofSuggesstionList.txt");
            SetSuggestionListHeight();
        }
    }
}
