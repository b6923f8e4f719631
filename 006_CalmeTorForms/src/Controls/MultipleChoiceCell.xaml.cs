/*
 * A list cell that pairs a label with a multi-select control named Multichoice and exposes
 * bindable properties for the label text, the selection, the layout orientation and two command
 * buttons. Property-changed callbacks copy new values into the child elements that
 * InitializeComponent creates. Selection moves both ways. A user's change in Multichoice is
 * written to SelectedItem, and a change to SelectedItem is written back to
 * Multichoice.SelectedItems. The selection handler detaches itself during that write so the two
 * paths don't feed each other.
 */
using System;
using Xamarin.Forms;
using System.Windows.Input;
using System.Collections;
using System.Collections.Generic;

namespace CalmeTor.Forms.Controls
{
    public partial class MultipleChoiceCell : ViewCell, ILabelSizableCell
    {
        /// <summary>
        /// OnTextChanged copies each new value into Label. It skips the copy while Label is still
        /// null.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(MultipleChoiceCell), null, BindingMode.TwoWay, null, OnTextChanged);
        public static readonly BindableProperty LastValueProperty = BindableProperty.Create("LastValue", typeof(string), typeof(MultipleChoiceCell), null, BindingMode.TwoWay, null);
        public static readonly BindableProperty MultichoiceTitleProperty = BindableProperty.Create("MultichoiceTitle", typeof(string), typeof(MultipleChoiceCell), null, BindingMode.TwoWay, null, OnMultichoiceTitleChanged);
        /// <summary>
        /// OneWayToSource sends the cell's selection out to the bound source. Setting it locally
        /// still runs OnSelectedItemChanged, which pushes the list into Multichoice.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(IList), typeof(MultipleChoiceCell), null, BindingMode.OneWayToSource, null, OnSelectedItemChanged);
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IList), typeof(MultipleChoiceCell), null, BindingMode.TwoWay, null);
        /// <summary>
        /// The default is StackOrientation.Vertical, the enum's zero value.
        /// OnStackLayoutOrientationChanged applies each change to the StackLayout child.
        /// </summary>
        public static readonly BindableProperty StackLayoutOrientationProperty =
        BindableProperty.Create("Orientation", typeof(StackOrientation), typeof(MultipleChoiceCell), default(StackOrientation), BindingMode.TwoWay, propertyChanged: OnStackLayoutOrientationChanged);
        /// <summary>
        /// With the default null, the info button keeps whatever visibility the XAML gives it until
        /// a command is assigned.
        /// </summary>
        public static readonly BindableProperty InfoButtonCommandProperty = BindableProperty.Create("InfoButtonCommand", typeof(ICommand), typeof(MultipleChoiceCell), null, BindingMode.TwoWay, propertyChanged: OnInfoButtonCommandChanged);
        public static readonly BindableProperty HistoryButtonCommandProperty = BindableProperty.Create("HistoryButtonCommand", typeof(ICommand), typeof(MultipleChoiceCell), null, BindingMode.TwoWay, propertyChanged: OnHistoryButtonCommandChanged);


        public MultipleChoiceCell()
        {
            InitializeComponent();
            // The handler is attached only after InitializeComponent, because Multichoice exists
            // only from that point.
            Multichoice.SelectionChanged += MutiChoiceOnselectedChange;
        }

        private void MutiChoiceOnselectedChange(object sender, SelectionChangedEventArgs e)
        {

            // A change that leaves nothing selected returns early. SelectedItem therefore keeps
            // the last non-empty selection and is never cleared from the control side.
            if (Multichoice == null || Multichoice.SelectedItems.Count < 1)
                return;

            // Assigning SelectedItem runs OnSelectedItemChanged, which sets
            // Multichoice.SelectedItems and raises SelectionChanged again. Unsubscribing first
            // stops that from re-entering this handler.
            Multichoice.SelectionChanged -= MutiChoiceOnselectedChange;
          // PreviousSelection is used only when CurrentSelection is null.
          SelectedItem = (IList)e.CurrentSelection ?? (IList)e.PreviousSelection;
            Multichoice.SelectionChanged += MutiChoiceOnselectedChange;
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

        public IList SelectedItem
        {
            get { return (IList)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Not a bindable property. It reads and writes Label.WidthRequest directly and stores
        /// nothing itself, so it works only after Label has been created.
        /// </summary>
        public double LabelWidth
        {
            get { return Label.WidthRequest; }
            set { Label.WidthRequest = value; }
        }

        public StackOrientation StackLayoutOrientation
        {
            get { return (StackOrientation)GetValue(StackLayoutOrientationProperty); }
            set { SetValue(StackLayoutOrientationProperty, value); }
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


        private static void OnSelectedItemChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (!(bindable is MultipleChoiceCell control) || control.Multichoice == null)
                return;

            // A null new value falls back to the old list. For example, if old is {A, B} and new
            // is null, Multichoice goes on showing A and B instead of clearing.
            control.Multichoice.SelectedItems = (IList<object>)newvalue ?? (IList<object>)oldvalue;

        }

        private static void OnTextChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (!(bindable is MultipleChoiceCell control) || control.Label == null)
                return;

            control.Label.Text = (string)newvalue;
        }

        private static void OnMultichoiceTitleChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (!(bindable is MultipleChoiceCell control) || control.Multichoice == null)
                return;
        }

        private static void OnStackLayoutOrientationChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (!(bindable is MultipleChoiceCell control) || control.StackLayout == null)
                return;

            control.StackLayout.Orientation = (StackOrientation)newvalue;
        }

        private static void OnInfoButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // The old and new commands are compared by reference, so assigning the same command
            // again changes nothing. Any other change, including one to null, sets the button
            // visible, and nothing in this class hides it again.
            if (!(bindable is MultipleChoiceCell control) || control.InfoButtonControlInternal == null || oldvalue == newvalue)
            {
                return;
            }
            control.InfoButtonControlInternal.IsVisible = true;
        }

        private static void OnHistoryButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // Same rule as the info button, applied to the history button.
            if (!(bindable is MultipleChoiceCell control) || control.HistoryButtonControlInternal == null || oldvalue == newvalue)
            {
                return;
            }
            control.HistoryButtonControlInternal.IsVisible = true;
        }

        /// <summary>
        /// Focus goes to the Multichoice control rather than to the label or the buttons.
        /// </summary>
        public void Focus()
        {
            Multichoice.Focus();
        }

        public void Unfocus()
        {
            // Mirrors Focus by removing focus from Multichoice.
            Multichoice.Unfocus();
        }
    }
}
