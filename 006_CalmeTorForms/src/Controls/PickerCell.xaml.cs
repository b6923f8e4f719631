/*
 * A Xamarin.Forms view cell that pairs a label with a Picker and exposes bindable properties for
 * the caption, the list of choices, the chosen item, the layout orientation and two optional
 * button commands. Each property-changed callback copies the new value onto the matching child
 * control from the XAML. The Picker's SelectedIndexChanged handler writes the user's choice back
 * into SelectedItem, which binds two-way by default. The picker shows each item's ToString text
 * while SelectedItem holds the item object, so the list index links the two. Callbacks return
 * early while the child controls are not yet built.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Input;
using CalmeTor.Forms.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Controls
{
	public partial class PickerCell : ViewCell, ILabelSizableCell
	{
		public PickerCell()
		{
			InitializeComponent();

			// Maps the picked index back to the item object. The guard skips a negative index,
			// which means no selection (for example after Items.Clear). It also skips any index
			// past the end: with 3 items, index 3 fails because 3 + 1 > 3.
			Picker.SelectedIndexChanged += (sender, args) =>
			{
				if (Picker == null || Picker.SelectedIndex < 0 || Picker.SelectedIndex + 1 > ItemsSource.Count)
				{
					return;
				}

				// Setting SelectedItem runs OnSelectedItemChanged, which writes IndexOf of that
				// item back to the picker, giving the index the user just chose.
				SelectedItem = ItemsSource?[Picker.SelectedIndex];
			};
		}
		//---------------------------------
		// Properties
		//----------------------------------
		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(PickerCell), default (string), BindingMode.OneWay, validateValue: default, propertyChanged: OnTextChanged, propertyChanging: default, coerceValue: default, defaultValueCreator: default);
		public string Text
		{
			get
			{
				return (string) (base.GetValue(TextProperty));
			}

			set
			{
				base.SetValue(TextProperty, value);
			}
		}

		/// <summary>
		/// Has no change callback, so setting it affects no child control; it only holds a value
		/// for bindings.
		/// </summary>
		public static readonly BindableProperty LastValueProperty = BindableProperty.Create("LastValue", typeof(string), typeof(PickerCell), default (string), BindingMode.OneWay, validateValue: default, propertyChanged: default, propertyChanging: default, coerceValue: default, defaultValueCreator: default);
		public string LastValue
		{
			get
			{
				return (string) (base.GetValue(LastValueProperty));
			}

			set
			{
				base.SetValue(LastValueProperty, value);
			}
		}

		public static readonly BindableProperty PickerTitleProperty = BindableProperty.Create("PickerTitle", typeof(string), typeof(PickerCell), default (string), BindingMode.OneWay, validateValue: default, propertyChanged: OnPickerTitleChanged, propertyChanging: default, coerceValue: default, defaultValueCreator: default);
		public string PickerTitle
		{
			get
			{
				return (string) (base.GetValue(PickerTitleProperty));
			}

			set
			{
				base.SetValue(PickerTitleProperty, value);
			}
		}

		/// <summary>
		/// Two-way by default, so a pick made in the picker flows out to the bound source.
		/// </summary>
		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(PickerCell), default (object), BindingMode.TwoWay, validateValue: default, propertyChanged: OnSelectedItemChanged, propertyChanging: default, coerceValue: default, defaultValueCreator: default);
		public object SelectedItem
		{
			get
			{
				return base.GetValue(SelectedItemProperty);
			}

			set
			{
				base.SetValue(SelectedItemProperty, value);
			}
		}

		/// <summary>
		/// Typed as IList because IndexOf is needed to convert between items and picker positions.
		/// </summary>
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IList), typeof(PickerCell), default (IList), BindingMode.OneWay, validateValue: default, propertyChanged: OnItemsSourceChanged, propertyChanging: default, coerceValue: default, defaultValueCreator: default);
		public IList ItemsSource
		{
			get
			{
				return (IList) base.GetValue(ItemsSourceProperty);
			}

			set
			{
				base.SetValue(ItemsSourceProperty, value);
			}
		}

		/// <summary>
		/// Has no bindable backing; it reads and writes the label's WidthRequest directly, so Label
		/// must already exist.
		/// </summary>
		public double LabelWidth
		{
			get
			{
				return Label.WidthRequest;
			}
			set
			{
				Label.WidthRequest = value;
			}
		}

		public static readonly BindableProperty StackLayoutOrientationProperty = BindableProperty.Create("Orientation", typeof(StackOrientation), typeof(PickerCell), StackOrientation.Vertical, BindingMode.OneWay, validateValue: default, propertyChanged: OnStackLayoutOrientationChanged, propertyChanging: default, coerceValue: default, defaultValueCreator: default);
		public StackOrientation StackLayoutOrientation
		{
			get
			{
				return (StackOrientation) base.GetValue(StackLayoutOrientationProperty);
			}

			set
			{
				base.SetValue(StackLayoutOrientationProperty, value);
			}
		}

		public static readonly BindableProperty InfoButtonCommandProperty = BindableProperty.Create("InfoButtonCommand", typeof(ICommand), typeof(PickerCell), default (ICommand), BindingMode.OneWay, validateValue: default, propertyChanged: OnInfoButtonCommandChanged, propertyChanging: default, coerceValue: default, defaultValueCreator: default);
		public ICommand InfoButtonCommand
		{
			get
			{
				return (ICommand) base.GetValue(InfoButtonCommandProperty);
			}

			set
			{
				base.SetValue(InfoButtonCommandProperty, value);
			}
		}

		public static readonly BindableProperty HistoryButtonCommandProperty = BindableProperty.Create("HistoryButtonCommand", typeof(ICommand), typeof(PickerCell), default(ICommand), BindingMode.OneWay, validateValue: default, propertyChanged: OnHistoryButtonCommandChanged, propertyChanging: default, coerceValue: default, defaultValueCreator: default);
		public ICommand HistoryButtonCommand
		{
			get
			{
				return (ICommand)base.GetValue(HistoryButtonCommandProperty);
			}

			set
			{
				base.SetValue(HistoryButtonCommandProperty, value);
			}
		}

		private static void OnTextChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			if ((bindable as PickerCell)?.Label == null)
			{
				return;
			}

			(bindable as PickerCell).Label.Text = (string) newvalue;
		}
		/// <summary>
		/// On UWP the title is never copied to the picker.
		/// </summary>
		private static void OnPickerTitleChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			if ((bindable as PickerCell)?.Picker == null || Device.RuntimePlatform == Device.UWP)
			{
				return;
			}

			(bindable as PickerCell).Picker.Title = (string) newvalue;
		}
		/// <summary>
		/// IndexOf returns -1 for an item not in the list, and assigning -1 clears the picker's
		/// selection.
		/// </summary>
		private static void OnSelectedItemChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			if ((bindable as PickerCell)?.Picker == null || (bindable as PickerCell).ItemsSource == null)
			{
				return;
			}
			(bindable as PickerCell).Picker.SelectedIndex = (bindable as PickerCell).ItemsSource.IndexOf(newvalue);
		}
		/// <summary>
		/// Rebuilds the picker's entries from scratch each time the list is replaced, so no stale
		/// entries remain.
		/// </summary>
		private static void OnItemsSourceChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			if ((bindable as PickerCell)?.Picker == null)
			{
				return;
			}

			(bindable as PickerCell).Picker.Items.Clear();

			if (newvalue == null)
			{
				return;
			}

			// A null item becomes an empty string rather than being skipped, so picker positions
			// stay aligned with list positions.
			foreach (var item in (IList) newvalue)
			{
				(bindable as PickerCell).Picker.Items.Add(item != null ? item.ToString() : string.Empty);
			}

			(bindable as PickerCell).Picker.SelectedIndex = ((IList) newvalue).IndexOf((bindable as PickerCell).SelectedItem);
		}
		private static void OnStackLayoutOrientationChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			if ((bindable as PickerCell)?.StackLayout == null)
			{
				return;
			}

			(bindable as PickerCell).StackLayout.Orientation = (StackOrientation) newvalue;
		}
		/// <summary>
		/// The info button is visible only while a command is set; setting null hides it. A
		/// repeated reference is ignored.
		/// </summary>
		private static void OnInfoButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			if ((bindable as PickerCell)?.InfoButtonControlInternal == null || oldvalue == newvalue)
			{
				return;
			}

			(bindable as PickerCell).InfoButtonControlInternal.IsVisible = newvalue != null;
		}

		/// <summary>
		/// Same rule as the info button: the history button shows only while a command is bound.
		/// </summary>
		private static void OnHistoryButtonCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			if ((bindable as PickerCell)?.HistoryButtonControlInternal == null || oldvalue == newvalue)
			{
				return;
			}

			(bindable as PickerCell).HistoryButtonControlInternal.IsVisible = newvalue != null;
		}

		/// <summary>
		/// Forwards focus to the inner picker, and Unfocus below does the same, so callers can open
		/// or close the choice list through the cell.
		/// </summary>
		public void Focus()
		{
			Picker.Focus();
		}
		public void Unfocus()
		{
			Picker.Unfocus();
		}
	}
}
