/*
 * Backs a Xamarin.Forms table cell that shows a title label next to optional info and history
 * buttons, along with a two-way bound list of CheckedItem choices. Each bindable property stores
 * its value, and some of them have change callbacks that push the value into controls built by
 * InitializeComponent. Text and MultichoiceTitle both write to the same Label, so whichever
 * changed last sets what it shows. Setting either command property makes its button visible.
 */
using System.Collections.Generic;
using System.Windows.Input;

using Xamarin.Forms;

using CalmeTor.Core.ViewModels.Documentation.Mios;

namespace CalmeTor.Forms.Controls
{
    public partial class MultiChoiceCell : ViewCell
    {
        /// <summary>
        /// Its change callback copies the new value into Label, and a null value clears the label.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text),
            typeof(string),
            typeof(MultiChoiceCell),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnTextChanged);

        /// <summary>
        /// There is no change callback, so this value is only stored for bindings and never touches
        /// a control here.
        /// </summary>
        public static readonly BindableProperty LastValueProperty = BindableProperty.Create(
            nameof(LastValue),
            typeof(string),
            typeof(MultiChoiceCell),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// This writes into the same Label as Text, so the two properties overwrite each other's
        /// display.
        /// </summary>
        public static readonly BindableProperty MultichoiceTitleProperty = BindableProperty.Create(
            nameof(MultichoiceTitle),
            typeof(string),
            typeof(MultiChoiceCell),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnMultichoiceTitleChanged);

        /// <summary>
        /// The two-way default lets a new list assigned to ItemsSource through the cell flow back
        /// to the bound source.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource),
            typeof(List<CheckedItem>),
            typeof(MultiChoiceCell),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty InfoButtonCommandProperty = BindableProperty.Create(
            nameof(InfoButtonCommand),
            typeof(ICommand),
            typeof(MultiChoiceCell),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnInfoButtonCommandChanged);

        public static readonly BindableProperty HistoryButtonCommandProperty = BindableProperty.Create(
            nameof(HistoryButtonCommand),
            typeof(ICommand),
            typeof(MultiChoiceCell),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnHistoryButtonCommandChanged);

        public MultiChoiceCell()
        {
            // This must run before Label and the button controls exist. The callbacks skip any
            // change that arrives while a control is still null, and nothing re-applies that value
            // later.
            InitializeComponent();
        }

        private static void OnMultichoiceTitleChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var cell = bindable as MultiChoiceCell;
            if (cell?.Label == null)
            {
                return;
            }

            // A null title keeps the previous text. For example, setting "A" and then null leaves
            // the label showing "A".
            cell.Label.Text = (string)(newvalue ?? oldvalue);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string LastValue
        {
            get { return (string)GetValue(LastValueProperty); }
            set { SetValue(LastValueProperty, value); }
        }

        public string MultichoiceTitle
        {
            get { return (string)GetValue(MultichoiceTitleProperty); }
            set { SetValue(MultichoiceTitleProperty, value); }
        }

        public List<CheckedItem> ItemsSource
        {
            get { return (List<CheckedItem>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// LabelWidth is not bindable. It reads and writes Label.WidthRequest directly, so it needs
        /// InitializeComponent to have run first.
        /// </summary>
        public double LabelWidth 
        {
            get 
            {
                return this.Label.WidthRequest;
            }
            set 
            {
                this.Label.WidthRequest = value;
            }
        }

        public ICommand InfoButtonCommand
        {
            get { return (ICommand)GetValue(InfoButtonCommandProperty); }
            set { SetValue(InfoButtonCommandProperty, value); }
        }

        public ICommand HistoryButtonCommand
        {
            get { return (ICommand)GetValue(HistoryButtonCommandProperty); }
            set { SetValue(HistoryButtonCommandProperty, value); }
        }

        private static void OnInfoButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var cell = bindable as MultiChoiceCell;
            // The check compares references, so assigning the same command instance again does
            // nothing.
            if (cell?.InfoButtonControlInternal == null || oldvalue == newvalue)
            {
                return;
            }

            // This handler only ever sets visibility to true and never sets it back to false.
            cell.InfoButtonControlInternal.IsVisible = true;
        }

        private static void OnHistoryButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var cell = bindable as MultiChoiceCell;
            if (cell?.HistoryButtonControlInternal == null || oldvalue == newvalue)
            {
                return;
            }

            // This mirrors the info button: the first distinct command shows the button, and it is
            // never hidden here.
            cell.HistoryButtonControlInternal.IsVisible = true;
        }

        private static void OnTextChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var cell = bindable as MultiChoiceCell;
            if (cell?.Label == null)
            {
                return;
            }

            // Unlike the title callback, a null Text is written through and blanks the label.
            cell.Label.Text = (string)newvalue;
        }
    }
}
