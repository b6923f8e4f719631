/*
 * A table cell that shows a text label, a picker for a date that may be empty, and a button that
 * clears that date. Each bindable property passes its new value to the matching child element
 * through a static change callback. The picker's selection event and the clear button write back
 * into Date, so two-way bindings see edits made inside the cell. The Text, Date and DefaultDate
 * callbacks ignore changes that arrive while Label or Picker is unset. LabelWidth splits the row
 * so the picker gets whatever width the label, padding, spacing and button leave.
 */
using System;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace CalmeTor.Forms.Controls
{
    public partial class NullableDatePickerCell : ViewCell, ILabelSizableCell
    {
        /// <summary>
        /// Bindable property <see cref="Text"/>.
        /// </summary>
        public static readonly BindableProperty TextProperty =
          BindableProperty.Create(
            nameof(Text),
            typeof(string),
            typeof(NullableDatePickerCell),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnTextChanged);

        /// <summary>
        /// Bindable property <see cref="Date"/>.
        /// </summary>
        public static readonly BindableProperty DateProperty =
            BindableProperty.Create(
            nameof(Date),
            typeof(DateTime?),
            typeof(NullableDatePickerCell),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnDateChanged);

        /// <summary>
        /// The value is passed to the picker's DefaultDate by OnDefaultDateChanged. The binding is
        /// one-way, so the cell never writes it back to the source, unlike Date and the other
        /// two-way properties.
        /// </summary>
        public static readonly BindableProperty DefaultDateProperty =
            BindableProperty.Create(
                nameof(DefaultDate),
                typeof(DateTime?),
                typeof(NullableDatePickerCell),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnDefaultDateChanged);

        /// <summary>
        /// Bindable property <see cref="IsNullable"/>.
        /// </summary>
        public static readonly BindableProperty IsNullableProperty =
            BindableProperty.Create(
              nameof(IsNullable),
              typeof(bool),
              typeof(NullableDatePickerCell),
              defaultValue: true,
              defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Bindable property <see cref="IsButtonVisible"/>.
        /// </summary>
        public static readonly BindableProperty IsButtonVisibleProperty =
            BindableProperty.Create(
              nameof(IsButtonVisible),
              typeof(bool),
              typeof(NullableDatePickerCell),
              defaultValue: true,
              defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Bindable property <see cref="MinimumDate"/>.
        /// </summary>
        public static readonly BindableProperty MinimumDateProperty =
            BindableProperty.Create(nameof(MinimumDate),
              typeof(DateTime),
              typeof(NullableDatePickerCell),
              defaultValue: DateTime.MinValue,
              defaultBindingMode: BindingMode.TwoWay,
              propertyChanged: OnMinimumDateChanged);

        /// <summary>
        /// Bindable property <see cref="MaximumDate"/>.
        /// </summary>
        public static readonly BindableProperty MaximumDateProperty =
            BindableProperty.Create(
            nameof(MaximumDate),
            typeof(DateTime),
            typeof(NullableDatePickerCell),
            defaultValue: DateTime.MaxValue,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnMaximumDateChanged);

        /// <summary>
        /// Occurs when the date has been selected.
        /// </summary>
        public event EventHandler DateSelected;

        public NullableDatePickerCell()
        {
            InitializeComponent();

            // Handlers go on the children only after InitializeComponent has created them.
            this.Picker.NullableDateSelected += (sender, args) =>
            {
                // Date is copied before DateSelected is raised, so listeners read the new value.
                // Setting Date also runs OnDateChanged, which hands the same value back to the
                // picker.
                this.Date = this.Picker.NullableDate;
                this.DateSelected?.Invoke(this, new EventArgs());
            };

            this.NullButton.Clicked += (s, a) =>
            {
                // When IsNullable is false the click does nothing, so the date cannot be cleared
                // even while the button is shown.
                if (this.IsNullable)
                {
                    // The picker is cleared directly as well. If Date is already null, SetValue
                    // raises no change, so OnDateChanged would not run and the picker could keep a
                    // stale date.
                    this.Picker.NullableDate = null;
                    this.Date = null;
                }
            };

        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public DateTime? Date
        {
            get => (DateTime?)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        public DateTime? DefaultDate
        {
            get => (DateTime?)GetValue(DefaultDateProperty);
            set => SetValue(DefaultDateProperty, value);
        }

        public bool IsNullable
        {
            get => (bool)GetValue(IsNullableProperty);
            set => SetValue(IsNullableProperty, value);
        }

        public DateTime MinimumDate
        {
            get => (DateTime)GetValue(MinimumDateProperty);
            set
            {
                this.SetValue(MinimumDateProperty, value);
                // Setting through SetValue already runs OnMinimumDateChanged. Bindings take only
                // that path, while this setter assigns the picker a second time.
                this.Picker.MinimumDate = value;
            }
        }

        public DateTime MaximumDate
        {
            get => (DateTime)GetValue(MaximumDateProperty);
            set
            {
                this.SetValue(MaximumDateProperty, value);
                this.Picker.MaximumDate = value;
            }
        }

        /// <summary>
        /// Gets or sets a value of IsButtonVisible.
        /// </summary>
        public bool IsButtonVisible
        {
            get => (bool)this.GetValue(IsButtonVisibleProperty);
            set => this.SetValue(IsButtonVisibleProperty, value);
        }

        /// <summary>
        /// Gets or sets the width of the label.
        /// </summary>
        public double LabelWidth
        {
            set
            {
                this.Label.WidthRequest = value;

                // The width is known only after layout. Before that it is not positive, so only
                // the label width is applied and the picker keeps its previous request.
                var totalWidth = this.StackLayout.Width;
                // Written as !(x > 0) so that NaN is rejected as well as zero and negatives.
                if (!(totalWidth > 0))
                {
                    return;
                }

                // A visible button that has not been measured yet counts as zero width.
                var buttonWidth = this.NullButton.IsVisible && this.NullButton.Width > 0 ? this.NullButton.Width : 0;
                var padding = this.StackLayout.Padding.HorizontalThickness;
                // Spacing is counted once between the label and the picker, and once more when the
                // button is shown as a further child.
                var spacing = this.StackLayout.Spacing * (this.NullButton.IsVisible ? 2 : 1);
                // Example: a 400-wide layout, padding 10 each side, spacing 6, a visible 40-wide
                // button and value 120 give 400 - 20 - 12 - 40 - 120 = 208 for the picker.
                this.Picker.WidthRequest = totalWidth - padding - spacing - buttonWidth - value;
            }
            get { return this.Label.WidthRequest; }
        }

        static void OnTextChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var cell = bindable as NullableDatePickerCell;
            if (cell?.Label is null)
            {
                return;
            }

            // The label text mirrors Text, and a null value clears it.
            cell.Label.Text = newvalue is null ? null : (string)newvalue;
        }

        static void OnDateChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var cell = bindable as NullableDatePickerCell;
            if (cell?.Picker is null)
            {
                return;
            }

            // A selection in the picker sets Date, which reaches here again with the value the
            // picker already holds.
            cell.Picker.NullableDate = (DateTime?)newvalue;
        }

        static void OnDefaultDateChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var cell = bindable as NullableDatePickerCell;
            if (cell?.Picker is null)
            {
                return;
            }

            cell.Picker.DefaultDate = (DateTime?)newvalue;
        }

        static void OnMinimumDateChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var self = (NullableDatePickerCell)bindable;
            // Keeps the picker's lower bound in step with MinimumDate, whether the change came
            // from a binding or from the property setter.
            self.Picker.MinimumDate = (DateTime)newvalue;
        }

        static void OnMaximumDateChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var self = (NullableDatePickerCell)bindable;
            // Mirrors OnMinimumDateChanged for the picker's upper bound.
            self.Picker.MaximumDate = (DateTime)newvalue;
        }
    }
}
