/*
 * A Xamarin.Forms cell that edits a value typed in two entry fields, a first part and an optional
 * second part, and joins them with Seperator and Scale into the two-way bindable Text. It also
 * shows a label, an optional icon button and buttons driven by four commands. Each bindable
 * property's change callback pushes its value into the XAML-named child controls, and each
 * callback returns early when the cell or the child it needs is missing. All command callbacks
 * subscribe the same OnCanExecuteChanged handler, which finds the matching button and enables or
 * dims it. The entries' TextChanged handlers rebuild Text and move focus between the two parts
 * based on LenghtOfFirstpart.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace CalmeTor.Forms.Controls
{
    public partial class TextFormatedCell : ViewCell, ILabelSizableCell
    {
        /// <summary>
        /// Its change callback shows the statistics button only while a command is set, and keeps
        /// its enabled state in sync with that command.
        /// </summary>
        public static readonly BindableProperty StatisticsButtonCommandProperty = BindableProperty.Create(nameof(StatisticsButtonCommand), typeof(ICommand), typeof(TextFormatedCell), default(ICommand), BindingMode.OneWay, propertyChanged: OnStatisticsButtonCommandChanged);
        /// <summary>
        /// FirstColumn and SecondColumn have no change callback, so setting them changes no child
        /// control from this class's code.
        /// </summary>
        public static readonly BindableProperty FirstColumnProperty = BindableProperty.Create(nameof(FirstColumn), typeof(GridLength), typeof(TextFormatedCell), new GridLength(), BindingMode.OneWay, null, null);
        public static readonly BindableProperty SecondColumnProperty = BindableProperty.Create(nameof(SecondColumn), typeof(GridLength), typeof(TextFormatedCell), new GridLength(), BindingMode.OneWay, null, null);

        public ICommand StatisticsButtonCommand
        {
            get => (ICommand)GetValue(StatisticsButtonCommandProperty);
            set => SetValue(StatisticsButtonCommandProperty, value);
        }

        /// <summary>
        /// Skips the work when the same command is assigned again. Otherwise it detaches the old
        /// command before attaching the new one, so the cell never listens to a command it no
        /// longer holds. It then calls OnCanExecuteChanged once so the button's state is right at
        /// once, before the first CanExecuteChanged event.
        /// </summary>
        private static void OnStatisticsButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = bindable as TextFormatedCell;
            if (control?.StatisticsButtonControlInternal == null || oldvalue == newvalue) return;

            if (oldvalue is ICommand oldCommand)
                oldCommand.CanExecuteChanged -= control.OnCanExecuteChanged;

            control.StatisticsButtonControlInternal.IsVisible = newvalue != null;

            if (newvalue is ICommand newCommand)
            {
                newCommand.CanExecuteChanged += control.OnCanExecuteChanged;
                control.OnCanExecuteChanged(newvalue, null);
            }
        }

        public Xamarin.Forms.GridLength FirstColumn
        {
            get => (Xamarin.Forms.GridLength)GetValue(FirstColumnProperty);
            set => SetValue(FirstColumnProperty, value);
        }

        public Xamarin.Forms.GridLength SecondColumn
        {
            get => (Xamarin.Forms.GridLength)GetValue(SecondColumnProperty);
            set => SetValue(SecondColumnProperty, value);
        }

        public TextFormatedCell()
        {
            InitializeComponent();

            // The three assignments to Text run in order and later ones override earlier ones.
            // With Seperator "," and Scale "kg", entries "72" and "5" give "72,5 kg". An empty
            // second entry, or LenghtOfSecondpart 0, gives "72 kg". If the second entry is empty
            // while LenghtOfSecondpart is above 0, the last branch wins and gives "72,0 kg".
            // PadLeft(1) on an empty string yields the single space before the scale.
            EntryControl.TextChanged += (sender, args) =>
            {
                EntryControl.Focus();
                Text = this.EntryControl.Text + this.Seperator + this.EntryControlSecond.Text + String.Empty.PadLeft(1) + this.Scale;
                if (this.LenghtOfSecondpart == 0 || String.IsNullOrEmpty(this.EntryControlSecond.Text))
                {
                    Text = this.EntryControl.Text + String.Empty.PadLeft(1) + this.Scale;
                }

                if (String.IsNullOrEmpty(this.EntryControlSecond.Text) && this.LenghtOfSecondpart > 0)
                {
                    Text = this.EntryControl.Text + this.Seperator + "0" + String.Empty.PadLeft(1) + this.Scale;
                }

                // Moves focus on once the first part reaches its set length. With
                // LenghtOfFirstpart 2, typing "7" keeps focus here and "72" jumps to the second
                // entry. With the default 0, clearing the first entry also jumps there.
                if (this.EntryControl.Text.Length == LenghtOfFirstpart)
                {
                    EntryControlSecond.Focus();
                }
            };

            // The rebuild mirrors the first handler, seen from the second part. With
            // LenghtOfFirstpart 0, Text holds only the second part and scale. An empty first entry
            // with LenghtOfFirstpart above 0 is shown as "0", so "" and "5" give "0,5 kg". An
            // empty second part with LenghtOfSecondpart above 0 becomes "0", as in the first
            // handler.
            EntryControlSecond.TextChanged += (sender, args) =>
            {
                EntryControlSecond.Focus();

                Text = this.EntryControl.Text + this.Seperator + this.EntryControlSecond.Text + String.Empty.PadLeft(1) + this.Scale;
                if (LenghtOfFirstpart == 0)
                {
                    Text = this.EntryControlSecond.Text + String.Empty.PadLeft(1) + this.Scale;
                }

                if (String.IsNullOrEmpty(this.EntryControl.Text) && LenghtOfFirstpart > 0)
                {
                    Text = "0" + this.Seperator + this.EntryControlSecond.Text + String.Empty.PadLeft(1) + this.Scale;
                }

                if (String.IsNullOrEmpty(this.EntryControlSecond.Text) && this.LenghtOfSecondpart > 0)
                {
                    Text = this.EntryControl.Text + this.Seperator + "0" + String.Empty.PadLeft(1) + this.Scale;
                }

                // Once the second part is emptied, for example by backspacing, focus returns to
                // the first entry so deletion can go on there.
                if (this.EntryControlSecond.Text.Length == 0)
                {
                    EntryControl.Focus();
                }
            };
        }

        /// <summary>
        /// Button_OnClicked reads Note and splits it into the two entries.
        /// </summary>
        public static readonly BindableProperty NoteProperty = BindableProperty.Create(nameof(Note), typeof(string), typeof(TextFormatedCell), default(string), BindingMode.OneWay, propertyChanged: null);

        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(string), typeof(TextFormatedCell), default(string), BindingMode.OneWay, propertyChanged: null);

        public static readonly BindableProperty DisplayValueProperty =
            BindableProperty.Create(nameof(DisplayValue), typeof(string), typeof(TextFormatedCell), default(string), BindingMode.OneWay, propertyChanged: null);

        public static readonly BindableProperty TextOfSecondpartProperty = BindableProperty.Create(nameof(TextOfSecondpart), typeof(string), typeof(TextFormatedCell), default(string), BindingMode.OneWay, propertyChanged: null);
        public static readonly BindableProperty TextOfFirstpartProperty = BindableProperty.Create(nameof(TextOfFirstpart), typeof(string), typeof(TextFormatedCell), default(string), BindingMode.OneWay, propertyChanged: null);

        /// <summary>
        /// Each part's length drives how Text is built and when focus moves. Both default to 0,
        /// which the handlers treat as "this part is not used" when building Text.
        /// </summary>
        public static readonly BindableProperty LenghtOfFirstpartProperty = BindableProperty.Create(nameof(LenghtOfFirstpart), typeof(int), typeof(TextFormatedCell), default(int), BindingMode.OneWay, propertyChanged: null);
        public static readonly BindableProperty LenghtOfSecondpartProperty = BindableProperty.Create(nameof(LenghtOfSecondpart), typeof(int), typeof(TextFormatedCell), default(int), BindingMode.OneWay, propertyChanged: null);

        public string Note
        {
            get => (string)GetValue(NoteProperty);
            set => SetValue(NoteProperty, value);
        }

        public string DisplayValue
        {
            get => (string)GetValue(DisplayValueProperty);
            set => SetValue(DisplayValueProperty, value);
        }

        public string Scale
        {
            get => (string)GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }

        public string TextOfSecondpart
        {
            get => (string)GetValue(TextOfSecondpartProperty);
            set => SetValue(TextOfSecondpartProperty, value);
        }

        public string TextOfFirstpart
        {
            get => (string)GetValue(TextOfFirstpartProperty);
            set => SetValue(TextOfFirstpartProperty, value);
        }

        public int LenghtOfFirstpart
        {
            get => (int)GetValue(LenghtOfFirstpartProperty);
            set => SetValue(LenghtOfFirstpartProperty, value);
        }
        public int LenghtOfSecondpart
        {
            get => (int)GetValue(LenghtOfSecondpartProperty);
            set => SetValue(LenghtOfSecondpartProperty, value);
        }

        public static readonly BindableProperty IsCalculatedProperty = BindableProperty.Create(nameof(IsCalculated), typeof(bool), typeof(TextFormatedCell), default(bool), BindingMode.OneWay, propertyChanged: null);
        public bool IsCalculated
        {
            get => (bool)GetValue(IsCalculatedProperty);
            set => SetValue(IsCalculatedProperty, value);
        }

        /// <summary>
        /// The separator goes between the two parts in Text. C# concatenation turns a null
        /// separator into an empty string, so the default null joins the parts directly.
        /// </summary>
        public static readonly BindableProperty SeperatorProperty = BindableProperty.Create(nameof(Seperator), typeof(string), typeof(TextFormatedCell), default(string), BindingMode.OneWay, propertyChanged: null);
        public string Seperator
        {
            get => (string)GetValue(SeperatorProperty);
            set => SetValue(SeperatorProperty, value);
        }

        /// <summary>
        /// Its callback applies one keyboard to both entries, so the two parts always accept the
        /// same kind of input.
        /// </summary>
        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(TextFormatedCell), null, BindingMode.OneWay,
                propertyChanged: OnKeyboardChanged);

        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string),
            typeof(TextFormatedCell), null, BindingMode.OneWay, propertyChanged: OnLabelChanged);

        public static readonly BindableProperty LabelColorProperty = BindableProperty.Create(nameof(LabelColor),
            typeof(Color),
            typeof(TextFormatedCell), new Color(), BindingMode.OneWay, propertyChanged: OnLabelColorChanged);

        /// <summary>
        /// Text is two-way, so the composed string flows back to the bound source. It has no change
        /// callback, so a new Text from the source does not refill the entries.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string),
            typeof(TextFormatedCell), null, BindingMode.TwoWay);

        public static readonly BindableProperty LastValueProperty = BindableProperty.Create(nameof(LastValue), typeof(string),
            typeof(TextFormatedCell), null, BindingMode.OneWay);

        /// <summary>
        /// Setting an icon also makes the button container visible, and that visibility feeds into
        /// the LabelWidth calculation.
        /// </summary>
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(ImageSource),
            typeof(TextFormatedCell), null, BindingMode.OneWay, propertyChanged: OnIconChanged);

        public static readonly BindableProperty StackLayoutOrientationProperty =
            BindableProperty.Create(nameof(StackLayoutOrientation), typeof(StackOrientation), typeof(TextFormatedCell),
                StackOrientation.Horizontal,
                BindingMode.OneWay, propertyChanged: OnStackLayoutOrientationChanged);

        /// <summary>
        /// The default of 32 is applied to the image as both width and height through
        /// OnButtonSizeChanged.
        /// </summary>
        public static readonly BindableProperty ButtonSizeProperty = BindableProperty.Create(nameof(ButtonSize),
            typeof(double),
            typeof(TextFormatedCell), 32.0, BindingMode.OneWay, propertyChanged: OnButtonSizeChanged);

        /// <summary>
        /// The main button's visibility is driven by Icon, not by this command. The command only
        /// sets whether the button is enabled.
        /// </summary>
        public static readonly BindableProperty ButtonCommandProperty = BindableProperty.Create(nameof(ButtonCommand),
            typeof(ICommand), typeof(TextFormatedCell), null, BindingMode.OneWay, propertyChanged: OnButtonCommandChanged);

        public static readonly BindableProperty InfoButtonCommandProperty =
            BindableProperty.Create(nameof(InfoButtonCommand), typeof(ICommand), typeof(TextFormatedCell), null,
                BindingMode.OneWay, propertyChanged: OnInfoButtonCommandChanged);

        public static readonly BindableProperty HistoryButtonCommandProperty =
            BindableProperty.Create(nameof(HistoryButtonCommand), typeof(ICommand), typeof(TextFormatedCell), null,
                BindingMode.OneWay, propertyChanged: OnHistoryButtonCommandChanged);

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public Color LabelColor
        {
            get => (Color)GetValue(LabelColorProperty);
            set => SetValue(LabelColorProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string LastValue
        {
            get => (string)GetValue(LastValueProperty);
            set => SetValue(LastValueProperty, value);
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public StackOrientation StackLayoutOrientation
        {
            get => (StackOrientation)GetValue(StackLayoutOrientationProperty);
            set => SetValue(StackLayoutOrientationProperty, value);
        }

        public double ButtonSize
        {
            get => (double)GetValue(ButtonSizeProperty);
            set => SetValue(ButtonSizeProperty, value);
        }

        public ICommand ButtonCommand
        {
            get => (ICommand)GetValue(ButtonCommandProperty);
            set => SetValue(ButtonCommandProperty, value);
        }


        public ICommand InfoButtonCommand
        {
            get => (ICommand)GetValue(InfoButtonCommandProperty);
            set => SetValue(InfoButtonCommandProperty, value);
        }

        public ICommand HistoryButtonCommand
        {
            get => (ICommand)GetValue(HistoryButtonCommandProperty);
            set => SetValue(HistoryButtonCommandProperty, value);
        }

        /// <summary>
        /// These protected accessors let derived cells reach the XAML-named children without the
        /// Internal names.
        /// </summary>
        protected Entry Entry => this.EntryControl;
        protected Entry EntrySecond => this.EntryControlSecond;

        protected Label LabelControl => this.LabelControlInternal;

        protected StackLayout Button => this.ButtonControlInternal;

        protected Image Image => this.ImageControlInternal;

        /// <summary>
        /// The setter sizes the first entry to fill what remains of the StackLayout row after
        /// padding, spacing, the button and the label. It counts one spacing gap, or two when the
        /// button is visible. Example: width 360, horizontal padding 20, spacing 10, a visible
        /// 32-wide button and a label of 100 give 360 - 20 - 20 - 32 - 100 = 188. It reads the
        /// layout's current measured Width, so it depends on layout having already run.
        /// </summary>
        public double LabelWidth
        {
            get => LabelControlInternal.WidthRequest;
            set
            {
                LabelControlInternal.WidthRequest = value;
                var buttonWidth = this.ButtonControlInternal.IsVisible ? ButtonControlInternal.Width : 0;
                var paddingWidth = this.StackLayout.Padding.HorizontalThickness;
                var spacing = this.StackLayout.Spacing * (this.ButtonControlInternal.IsVisible ? 2 : 1);
                this.EntryControl.WidthRequest = this.StackLayout.Width - paddingWidth - spacing - buttonWidth - value;
            }
        }

        /// <summary>
        /// Both entries get the new keyboard; there is no null check on the entries themselves.
        /// </summary>
        private static void OnKeyboardChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var myControl = bindable as TextFormatedCell;

            if (myControl == null)
                return;

            myControl.EntryControl.Keyboard = (Keyboard)newvalue;
            myControl.EntryControlSecond.Keyboard = (Keyboard)newvalue;

        }

        private static void OnLabelChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var myControl = bindable as TextFormatedCell;

            if (myControl?.LabelControlInternal == null)
                return;

            myControl.LabelControlInternal.Text = (string)newvalue;
        }

        private static void OnLabelColorChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var myControl = bindable as TextFormatedCell;

            if (myControl?.LabelControlInternal == null)
                return;

            myControl.LabelControlInternal.TextColor = (Color)newvalue;
        }

        /// <summary>
        /// Besides setting the image, this hides the whole button container when the icon is
        /// cleared and shows it when one is set.
        /// </summary>
        private static void OnIconChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var myControl = bindable as TextFormatedCell;

            if (myControl?.ImageControlInternal == null)
                return;

            myControl.ImageControlInternal.Source = (ImageSource)newvalue;
            myControl.ButtonControlInternal.IsVisible = newvalue != null;
        }

        private static void OnStackLayoutOrientationChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var myControl = bindable as TextFormatedCell;

            if (myControl?.StackLayout == null)
                return;

            myControl.StackLayout.Orientation = (StackOrientation)newvalue;
        }

        /// <summary>
        /// Keeps the image square by applying one size to both width and height.
        /// </summary>
        private static void OnButtonSizeChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var myControl = bindable as TextFormatedCell;

            if (myControl?.ImageControlInternal == null)
                return;

            myControl.ImageControlInternal.WidthRequest = (double)newvalue;
            myControl.ImageControlInternal.HeightRequest = (double)newvalue;
        }

        /// <summary>
        /// Unlike the other command callbacks, this one does not change visibility. It only swaps
        /// the CanExecuteChanged subscription and syncs the enabled state.
        /// </summary>
        private static void OnButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = bindable as TextFormatedCell;
            if (control?.ButtonControlInternal == null || oldvalue == newvalue) return;

            if (oldvalue is ICommand oldCommand)
                oldCommand.CanExecuteChanged -= control.OnCanExecuteChanged;
            if (newvalue is ICommand newCommand)
            {
                newCommand.CanExecuteChanged += control.OnCanExecuteChanged;
                control.OnCanExecuteChanged(newvalue, null);
            }
        }

        /// <summary>
        /// Same pattern as the statistics command: the info button is visible only while a command
        /// is bound.
        /// </summary>
        private static void OnInfoButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = bindable as TextFormatedCell;
            if (control?.InfoButtonControlInternal == null || oldvalue == newvalue) return;

            if (oldvalue is ICommand oldCommand)
                oldCommand.CanExecuteChanged -= control.OnCanExecuteChanged;

            control.InfoButtonControlInternal.IsVisible = newvalue != null;

            if (newvalue is ICommand newCommand)
            {
                newCommand.CanExecuteChanged += control.OnCanExecuteChanged;
                control.OnCanExecuteChanged(newvalue, null);
            }
        }

        /// <summary>
        /// Same pattern for the history button: it is visible only while a command is bound.
        /// </summary>
        private static void OnHistoryButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = bindable as TextFormatedCell;
            if (control?.HistoryButtonControlInternal == null || oldvalue == newvalue) return;

            if (oldvalue is ICommand oldCommand)
                oldCommand.CanExecuteChanged -= control.OnCanExecuteChanged;

            control.HistoryButtonControlInternal.IsVisible = newvalue != null;

            if (newvalue is ICommand newCommand)
            {
                newCommand.CanExecuteChanged += control.OnCanExecuteChanged;
                control.OnCanExecuteChanged(newvalue, null);
            }
        }

        /// <summary>
        /// This single handler serves all four commands. It finds the button by comparing the
        /// sender with each command property in this order: Info, History, Statistics, then the
        /// main button as the fallback. If one command instance is bound to two properties, the
        /// first match in that order wins. Xamarin.Forms runs change callbacks after storing the
        /// new value, so the direct calls from those callbacks match the new command. A disabled
        /// button stays visible at 0.25 opacity.
        /// </summary>
        private void OnCanExecuteChanged(object sender, EventArgs eventArgs)
        {
            var command = sender as ICommand;
            var canExecute = command.CanExecute(null);
            VisualElement button = command == InfoButtonCommand ? InfoButtonControlInternal : command == HistoryButtonCommand ? HistoryButtonControlInternal
                : command == StatisticsButtonCommand ? StatisticsButtonControlInternal : ButtonControlInternal;
            button.IsEnabled = canExecute;
            button.Opacity = canExecute ? 1 : 0.25;
        }

        /// <summary>
        /// Tapping the entry area focuses the first part, from which the TextChanged logic can move
        /// focus on.
        /// </summary>
        protected void OnEntryContainerTapped(object sender, EventArgs e)
        {
            EntryControl.Focus();
        }

        /// <summary>
        /// Splits Note into the two entries according to the Label text; for other labels or a null
        /// Note it does nothing. Setting the entries fires their TextChanged handlers, which
        /// rebuild Text. For "BMI", "23,4" gives "23" and "4", and a Note with no comma puts "0" in
        /// the second part. For "Schwangerschaftswoche", "12+3" gives "12" and "3". For "Tag p.p.",
        /// "Tag 5" becomes "5" in the first entry, and the second entry is left unchanged.
        /// </summary>
        private void Button_OnClicked(object sender, EventArgs e)
        {
            if (Note != null)
            {
                if (this.Label == "BMI")
                {
                    string[] bmiparts = this.Note.Split(',');
                    this.EntryControl.Text = bmiparts[0];
                    this.EntryControlSecond.Text = bmiparts.Length > 1 ? bmiparts[1] : "0";
                }
                else if (this.Label == "Schwangerschaftswoche")
                {
                    string[] pregweekparts = this.Note.Split('+');
                    this.EntryControl.Text = pregweekparts[0];
                    this.EntryControlSecond.Text = pregweekparts.Length > 1 ? pregweekparts[1] : "0";
                }
                else if (this.Label == "Tag p.p.")
                {
                    this.EntryControl.Text = this.Note.Replace("Tag", string.Empty).Trim();
                }

            }
        }

        /// <summary>
        /// Shows the note button and note label. No code in this class hides them again.
        /// </summary>
        private void ImageButton_OnClicked(object sender, EventArgs e)
        {
            NoteButton.IsVisible = true;
            NoteLabel.IsVisible = true;
        }
    }
}
