/*
 * A composite Xamarin.Forms view that wraps an inner Entry, a StackLayout and two buttons created
 * by InitializeComponent, and exposes their settings as bindable properties. Each property's
 * static change handler copies the new value onto the matching inner control. The constructor also
 * feeds the inner Entry's edits back into Text, so a two-way binding on Text carries values in
 * both directions. The info and history buttons are shown while a command is assigned and hidden
 * when it is cleared.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntryCell : Xamarin.Forms.ContentView
    {
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create("Keyboard", typeof(Keyboard), typeof(EntryCell), default(Keyboard), BindingMode.OneWay, propertyChanged: OnKeyboardChanged);
        public Keyboard Keyboard { get { return (Keyboard)GetValue(KeyboardProperty); } set { SetValue(KeyboardProperty, value); } }

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(string), typeof(EntryCell), default(string), BindingMode.OneWay, propertyChanged: OnPlaceholderChanged);
        public string Placeholder { get { return (string)GetValue(PlaceholderProperty); } set { SetValue(PlaceholderProperty, value); } }

        /// <summary>
        /// Text is two-way. Its handler pushes the value into the inner Entry, and the Entry's
        /// TextChanged writes it back. The round trip stops because setting an equal value raises
        /// no further change.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(EntryCell), default(string), BindingMode.TwoWay, propertyChanged: OnTextChanged);
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }

        /// <summary>
        /// LastValue has no change handler, so setting it never touches the inner controls.
        /// </summary>
        public static readonly BindableProperty LastValueProperty = BindableProperty.Create("LastValue", typeof(string), typeof(EntryCell), default(string), BindingMode.OneWay);
        public string LastValue { get { return (string)GetValue(LastValueProperty); } set { SetValue(LastValueProperty, value); } }

        public static readonly BindableProperty XAlignProperty = BindableProperty.Create("XAlign", typeof(TextAlignment), typeof(EntryCell), TextAlignment.Start, BindingMode.OneWay, propertyChanged: OnXAlignChanged);
        public TextAlignment XAlign { get { return (TextAlignment)GetValue(XAlignProperty); } set { SetValue(XAlignProperty, value); } }

        /// <summary>
        /// This is the same property object as XAlignProperty, not a second property. A binding on
        /// either name reads and writes one stored value, and HorizontalTextAlignment simply
        /// forwards to XAlign.
        /// </summary>
        public static readonly BindableProperty HorizontalTextAlignmentProperty = XAlignProperty;
        public TextAlignment HorizontalTextAlignment { get { return XAlign; } set { XAlign = value; } }

        /// <summary>
        /// Bindable change handlers run only when the value actually changes. The default
        /// Horizontal is therefore never copied onto StackLayout by this code; only later
        /// assignments are.
        /// </summary>
        public static readonly BindableProperty StackLayoutOrientationProperty = BindableProperty.Create("StackLayoutOrientation", typeof(StackOrientation), typeof(EntryCell), StackOrientation.Horizontal, BindingMode.OneWay, propertyChanged: OnStackLayoutOrientationChanged);
        public StackOrientation StackLayoutOrientation { get { return (StackOrientation)GetValue(StackLayoutOrientationProperty); } set { SetValue(StackLayoutOrientationProperty, value); } }

        /// <summary>
        /// The default is null, so the handler does not run until a command is assigned. The
        /// button's visibility before that comes from the layout itself.
        /// </summary>
        public static readonly BindableProperty InfoButtonCommandProperty = BindableProperty.Create("InfoButtonCommand", typeof(ICommand), typeof(EntryCell), default(ICommand), BindingMode.OneWay, propertyChanged: OnInfoButtonCommandChanged);
        public ICommand InfoButtonCommand { get { return (ICommand)GetValue(InfoButtonCommandProperty); } set { SetValue(InfoButtonCommandProperty, value); } }
        public static readonly BindableProperty HistoryButtonCommandProperty = BindableProperty.Create("HistoryButtonCommand", typeof(ICommand), typeof(EntryCell), default(ICommand), BindingMode.OneWay, propertyChanged: OnHistoryButtonCommandChanged);
        public ICommand HistoryButtonCommand { get { return (ICommand)GetValue(HistoryButtonCommandProperty); } set { SetValue(HistoryButtonCommandProperty, value); } }

        // Facade pattern
        protected Entry Entry { get { return this.EntryControlInternal; } }

        public EntryCell()
        {
            // This must run before the event subscription below, because it creates
            // EntryControlInternal.
            InitializeComponent();

            // Whenever text is changed in internal UI, update Text for (two way) binding
            this.EntryControlInternal.TextChanged += (sender, args) => {
                // Assigning Text triggers OnTextChanged, which sets the same string back on the
                // Entry. That write is equal to the current text, so it does not loop.
                Text = this.EntryControlInternal.Text;
            };
        }
        static void OnKeyboardChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // A bindable that is not an EntryCell is ignored rather than throwing on the cast.
            var ctrl = bindable as EntryCell;
            if (ctrl == null)
                return;
            ctrl.EntryControlInternal.Keyboard = (Keyboard)newvalue;
        }
        static void OnPlaceholderChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var ctrl = bindable as EntryCell;
            // The null-conditional covers both a non-EntryCell bindable and an inner Entry that
            // does not exist yet.
            if (ctrl?.EntryControlInternal == null)
                return;
            ctrl.EntryControlInternal.Placeholder = (string)newvalue;
        }
        static void OnTextChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var ctrl = bindable as EntryCell;
            if (ctrl?.EntryControlInternal == null)
                return;
            ctrl.EntryControlInternal.Text = (string)newvalue;
        }
        static void OnXAlignChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
        }
        static void OnStackLayoutOrientationChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var ctrl = bindable as EntryCell;
            if (ctrl?.StackLayout == null)
                return;
            ctrl.StackLayout.Orientation = (StackOrientation)newvalue;
        }
        static void OnInfoButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var ctrl = bindable as EntryCell;
            if (ctrl?.InfoButtonControlInternal == null)
                return;
            // For boxed command objects this is a reference comparison. Re-assigning the same
            // command instance leaves visibility untouched.
            if (oldvalue != newvalue) {
                // For example, assigning a command shows the button, and setting the property back
                // to null hides it again.
                ctrl.InfoButtonControlInternal.IsVisible = newvalue != null;
            }
        }
        static void OnHistoryButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var ctrl = bindable as EntryCell;
            if (ctrl?.HistoryButtonControlInternal == null)
                return;
            if (oldvalue != newvalue) {
                ctrl.HistoryButtonControlInternal.IsVisible = newvalue != null;
            }
        }
        void OnEntryContainerTapped(object sender, EventArgs e)
        {
            // Tapping anywhere in the container moves focus to the inner Entry, so the whole cell
            // acts as the tap target for editing.
            this.EntryControlInternal.Focus();
        }
    }
}
