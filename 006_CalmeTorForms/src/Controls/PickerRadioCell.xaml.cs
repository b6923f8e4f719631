/*
 * A Xamarin.Forms view cell that shows a titled label above a list of radio-style choices; tapping
 * a row leaves that row checked and every other row unchecked. Bindable properties hold text,
 * title, items, the selected item and two commands. Their change callbacks write Title and Text
 * into the same Label and reveal the info and history buttons once a command is assigned. The
 * selection handler reads the choices from a PickerRadioTile binding context, rebuilds them as new
 * CheckedItem objects, writes the chosen text to SelectedItem and swaps the list's ItemsSource.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using CalmeTor.Core.ViewModels.Documentation.Mios;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using Xamarin.Forms;

namespace CalmeTor.Forms.Controls
{
    public partial class PickerRadioCell: ViewCell
    {
        #region Properties

        /// <summary>
        /// Gets or sets the bindable property for Text.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(propertyName: "Text",
                                    typeof(string),
                                    declaringType: typeof(PickerRadioCell),
                                    defaultBindingMode: BindingMode.OneWay,
                                    propertyChanged: OnTextChanged);

        /// <summary>
        /// Text and Title both write into Label.Text, so whichever of the two changed last is what
        /// the label shows.
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Gets or sets the bindable property for LastValue.
        /// </summary>
        public static readonly BindableProperty LastValueProperty =
            BindableProperty.Create(propertyName: "LastValue",
                                        returnType: typeof(string),
                                        declaringType: typeof(PickerRadioCell),
                                        defaultValue: default(string),
                                        propertyChanged: null);
        /// <summary>
        /// No change callback is attached, so setting LastValue does not update any child control.
        /// </summary>
        public string LastValue
        {
            get => (string)GetValue(LastValueProperty);
            set => SetValue(LastValueProperty, value);
        }

        /// <summary>
        /// Gets or sets the bindable property for Title.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(propertyName: "Title",
                                    typeof(string),
                                    declaringType: typeof(PickerRadioCell),
                                    defaultBindingMode: BindingMode.OneWay,
                                    propertyChanged: OnTitleChanged);

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Gets or sets the bindable property for ItemsSource.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(propertyName: "ItemsSource",
                                    typeof(List<CheckedItem>),
                                    declaringType: typeof(PickerRadioCell),
                                    defaultBindingMode: BindingMode.TwoWay,
                                    propertyChanged: null);

        /// <summary>
        /// Defaults to two-way binding but has no callback, so assigning it does not repopulate the
        /// list here; the selection handler fills the list from the binding context's Selections
        /// instead.
        /// </summary>
        public List<CheckedItem> ItemsSource
        {
            get => (List<CheckedItem>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// Gets or sets the width of the label.
        /// </summary>
        public double LabelWidth
        {
            // Not bindable: it forwards straight to the XAML Label's WidthRequest, so it only
            // works once InitializeComponent has created Label.
            get { return Label.WidthRequest; }
            set { Label.WidthRequest = value; }
        }

        /// <summary>
        /// Gets or sets the bindable property for InfoButtonCommand.
        /// </summary>
        public static readonly BindableProperty InfoButtonCommandProperty =
            BindableProperty.Create(propertyName: "InfoButtonCommand",
                                        returnType: typeof(ICommand),
                                        declaringType: typeof(PickerRadioCell),
                                        defaultValue: default(ICommand),
                                        propertyChanged: OnInfoButtonCommandChanged);

        public ICommand InfoButtonCommand
        {
            get => (ICommand)GetValue(InfoButtonCommandProperty);
            set => SetValue(InfoButtonCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets the bindable property for HistoryButtonCommand.
        /// </summary>
        public static readonly BindableProperty HistoryButtonCommandProperty =
            BindableProperty.Create(propertyName: "HistoryButtonCommand",
                                        returnType: typeof(ICommand),
                                        declaringType: typeof(PickerRadioCell),
                                        defaultValue: default(ICommand),
                                        propertyChanged: OnHistoryButtonCommandChanged);

        public ICommand HistoryButtonCommand
        {
            get => (ICommand)GetValue(HistoryButtonCommandProperty);
            set => SetValue(HistoryButtonCommandProperty, value);
        }

        /// <summary>
        /// Returns early if the cell or its info button does not exist yet. Any assignment that
        /// differs by reference from the old value makes the button visible, including setting the
        /// command back to null, and nothing here ever hides it again.
        /// </summary>
        private static void OnInfoButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            PickerRadioCell entryCell = bindable as PickerRadioCell;
            if (entryCell?.InfoButtonControlInternal == null) { return; }
            if (oldvalue == newvalue) return;

            entryCell.InfoButtonControlInternal.IsVisible = true;
        }

        /// <summary>
        /// Works like the info-button callback: any differing assignment, null included, makes the
        /// history button visible, and nothing here hides it.
        /// </summary>
        private static void OnHistoryButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            PickerRadioCell entryCell = bindable as PickerRadioCell;
            if (entryCell?.HistoryButtonControlInternal == null) { return; }
            if (oldvalue == newvalue) return;

            entryCell.HistoryButtonControlInternal.IsVisible = true;
        }

        private static void OnTitleChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            PickerRadioCell entryCell = bindable as PickerRadioCell;
            if (entryCell?.Label == null) { return; }

            // Falls back to the old value when the new one is null, so clearing Title keeps the
            // previous text; for example, setting "A" then null leaves the label showing "A".
            entryCell.Label.Text = (string)(newvalue ?? oldvalue);
        }

        /// <summary>
        /// Gets or sets the bindable property for SelectedItem.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(propertyName: "SelectedItem",
                                                                                          returnType: typeof(object),
                                                                                          declaringType: typeof(PickerRadioCell),
                                                                                          defaultValue: default(object),
                                                                                          defaultBindingMode: BindingMode.TwoWay, propertyChanged: null);

        /// <summary>
        /// Declared as object, but the selection handler stores the chosen item's Text string here
        /// rather than the CheckedItem itself.
        /// </summary>
        public Object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }


        private static void OnTextChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            PickerRadioCell entryCell = bindable as PickerRadioCell;
            if (entryCell?.Label == null) { return; }

            // Unlike the Title callback, a null value here clears the label.
            entryCell.Label.Text = (string)newvalue;
        }

        #endregion

        /// <summary>
        /// Working copy rebuilt on every selection; it becomes the list's ItemsSource, replacing
        /// whatever was there before.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<CheckedItem> _checkedItems;

        public PickerRadioCell()
        {
            // Builds the XAML controls (Label and the two buttons) that LabelWidth and the
            // property callbacks reach into.
            InitializeComponent();
        }

        private void ListViews_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ListView list = (ListView)sender;
            if (list != null)
            {
                // The handler acts only when the list's BindingContext is a PickerRadioTile; any
                // other context leaves the list unchanged.
                var itemView = list.BindingContext as PickerRadioTile;
                if (itemView != null)
                {
                    var item = itemView;
                    // The copy is made before the null-selection check, so a deselection still
                    // builds it but then returns without changing SelectedItem or the list.
                    _checkedItems = new System.Collections.ObjectModel.ObservableCollection<CheckedItem>();
                    foreach (CheckedItem selection in item.Selections)
                    {
                        _checkedItems.Add(selection);
                    }

                    if (e.SelectedItem == null) { return; }
                    int position = e.SelectedItemIndex;
                    if (position >= 0)
                    {
                        // Each entry is replaced through the indexer rather than edited in place,
                        // which makes the ObservableCollection raise a Replace notification for
                        // every row, so the list redraws each one.
                        for (int i = 0; i < _checkedItems.Count; i++)
                         {
                             var original = _checkedItems[i];
                             _checkedItems[i] = new CheckedItem { IsChecked = false, Text = original.Text, Position = original.Position };
                         }

                        // After the reset loop, previous.IsChecked is always false, so the toggle
                        // always yields true; with three items and a tap on index 1, the result is
                        // false, true, false.
                        var previous = _checkedItems[position];
                         _checkedItems[position] = new CheckedItem { IsChecked = !previous.IsChecked, Text = previous.Text, Position = previous.Position };
                    }

                    // Pushes the chosen row's text through the two-way SelectedItem binding.
                    this.SelectedItem = _checkedItems[position].Text;
                    // The new collection holds new CheckedItem objects, so the tile's Selections
                    // still holds the original objects with their earlier IsChecked values.
                    list.ItemsSource = _checkedItems;
                }
            }
        }
    }
}
