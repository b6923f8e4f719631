/*
 * Nullable-value editors for Forms pages: a date picker, a time cell, a numeric entry cell and a
 * number shown from a dialog. Each keeps its value in bindable properties. Typed text is parsed
 * into that value, and a value change is written back as formatted text. Text that does not parse
 * leaves the last value in place. The number picker takes its new value from an
 * INumberPickerService resolved through the MvvmCross IoC container. The dialog is shown only when
 * ShowPickerAsync is called. Inner views are wired to their control with the Bound helper.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using CalmeTor.Core.Services;
using MvvmCross;
using Xamarin.Forms;

namespace CalmeTor.Forms.Controls
{
    /// <summary>A date picker whose date may be empty.</summary>
    public class NullableDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(NullableDatePicker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) =>
            {
                // Only a non-null date is pushed into the base Date; setting null leaves Date
                // untouched, and only DisplayText turns empty.
                if (n is DateTime date)
                {
                    ((NullableDatePicker)b).Date = date;
                }
            });
        public static readonly BindableProperty DefaultDateProperty = BindableProperty.Create(nameof(DefaultDate), typeof(DateTime?), typeof(NullableDatePicker));
        /// <summary>
        /// The default format writes a two-digit day, a two-digit month and a four-digit year,
        /// separated by dots.
        /// </summary>
        public static readonly BindableProperty DateFormatProperty = BindableProperty.Create(nameof(DateFormat), typeof(string), typeof(NullableDatePicker), "dd.MM.yyyy");

        public DateTime? NullableDate { get => (DateTime?)GetValue(NullableDateProperty); set => SetValue(NullableDateProperty, value); }
        public DateTime? DefaultDate { get => (DateTime?)GetValue(DefaultDateProperty); set => SetValue(DefaultDateProperty, value); }
        public string DateFormat { get => (string)GetValue(DateFormatProperty); set => SetValue(DateFormatProperty, value); }

        public event EventHandler NullableDateSelected;

        /// <summary>
        /// A null NullableDate displays as empty text even though the base Date still holds a
        /// value. Formatting uses the invariant culture, so the separators stay fixed.
        /// </summary>
        public override string DisplayText => NullableDate?.ToString(DateFormat, CultureInfo.InvariantCulture) ?? string.Empty;

        public override void Pick(DateTime date)
        {
            // The base pick runs first, then NullableDate is set, and the event is raised last, so
            // its handlers already see the new nullable value.
            base.Pick(date);
            NullableDate = date;
            NullableDateSelected?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A cell with a time (hours:minutes) that may be empty when nullable; its date is the day the time falls on.</summary>
    public class NullableTimePickerCell : ViewCell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(NullableTimePickerCell));
        /// <summary>
        /// Writing the text raises the entry's TextChanged, which parses it back to the same value.
        /// A bindable property that is set to an equal value raises no change, so the round trip
        /// stops there. TimeSelected still fires when that text changed.
        /// </summary>
        public static readonly BindableProperty TimeProperty = BindableProperty.Create(nameof(Time), typeof(TimeSpan?), typeof(NullableTimePickerCell), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((NullableTimePickerCell)b)._entry.Text = ((TimeSpan?)n)?.ToString(@"hh\:mm", CultureInfo.InvariantCulture));
        public static readonly BindableProperty IsNullableProperty = BindableProperty.Create(nameof(IsNullable), typeof(bool), typeof(NullableTimePickerCell), true);
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(NullableTimePickerCell));
        public static readonly BindableProperty IsButtonVisibleProperty = BindableProperty.Create(nameof(IsButtonVisible), typeof(bool), typeof(NullableTimePickerCell), true);

        /// <summary>
        /// A shared entry lets the Time change handler write its text directly.
        /// </summary>
        private readonly Entry _entry = new Entry { Placeholder = "hh:mm", Keyboard = Keyboard.Numeric };

        public NullableTimePickerCell()
        {
            _entry.Bound(VisualElement.IsEnabledProperty, nameof(IsEnabled), this);
            _entry.TextChanged += (s, e) =>
            {
                // "9:05" parses to nine hours five minutes. A value of one day or more never
                // becomes Time.
                if (TimeSpan.TryParseExact(e.NewTextValue, @"h\:mm", CultureInfo.InvariantCulture, out var time) && time < TimeSpan.FromDays(1))
                {
                    Time = time;
                }
                else if (string.IsNullOrWhiteSpace(e.NewTextValue) && IsNullable)
                {
                    // Clearing the text clears Time only when IsNullable is set; otherwise the
                    // entry shows empty while Time keeps its last value.
                    Time = null;
                }
                else
                {
                    // Partial or invalid input such as "9:" changes nothing and raises no event,
                    // so typing halfway never wipes the value.
                    return;
                }
                // This runs after either accepted case, including the null case.
                TimeSelected?.Invoke(this, EventArgs.Empty);
            };
            // The label shows the cell's Text and the entry sits beside it.
            View = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { new Label().Bound(Label.TextProperty, nameof(Text), this), _entry } };
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public TimeSpan? Time { get => (TimeSpan?)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }
        public bool IsNullable { get => (bool)GetValue(IsNullableProperty); set => SetValue(IsNullableProperty, value); }
        public DateTime? Date { get => (DateTime?)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public bool IsButtonVisible { get => (bool)GetValue(IsButtonVisibleProperty); set => SetValue(IsButtonVisibleProperty, value); }

        public event EventHandler TimeSelected;
    }

    /// <summary>A cell with a label and an entry for a number.</summary>
    public class NumericEntryCell : ViewCell
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(NumericEntryCell));
        /// <summary>
        /// The two-way binding below carries whatever the user types straight back to whatever is
        /// bound to Text; no parsing or validation happens here.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(NumericEntryCell), null, BindingMode.TwoWay);
        public static readonly BindableProperty XAlignProperty = BindableProperty.Create(nameof(XAlign), typeof(TextAlignment), typeof(NumericEntryCell), TextAlignment.Start);
        public static readonly BindableProperty IsIntegerProperty = BindableProperty.Create(nameof(IsInteger), typeof(bool), typeof(NumericEntryCell), false);

        public NumericEntryCell()
        {
            var entry = new Entry { Keyboard = Keyboard.Numeric }
                .Bound(Entry.TextProperty, nameof(Text), this, BindingMode.TwoWay)
                .Bound(VisualElement.IsEnabledProperty, nameof(IsEnabled), this);
            View = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { new Xamarin.Forms.Label().Bound(Xamarin.Forms.Label.TextProperty, nameof(Label), this), entry } };
        }

        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public TextAlignment XAlign { get => (TextAlignment)GetValue(XAlignProperty); set => SetValue(XAlignProperty, value); }
        public bool IsInteger { get => (bool)GetValue(IsIntegerProperty); set => SetValue(IsIntegerProperty, value); }
    }

    /// <summary>A number that the number picker dialog sets.</summary>
    public class NumberPicker : ContentView
    {
        /// <summary>
        /// A Value change reformats the label, and so does a Decimals change at 284, so the shown
        /// precision follows both.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(decimal?), typeof(NumberPicker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((NumberPicker)b).ShowValue());
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(NumberPicker));
        public static readonly BindableProperty DigitsProperty = BindableProperty.Create(nameof(Digits), typeof(int), typeof(NumberPicker), 1);
        public static readonly BindableProperty DecimalsProperty = BindableProperty.Create(nameof(Decimals), typeof(int), typeof(NumberPicker), 0,
            propertyChanged: (b, o, n) => ((NumberPicker)b).ShowValue());

        private readonly Label _label = new Label();

        public NumberPicker()
        {
            Content = _label;
        }

        public decimal? Value { get => (decimal?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public int Digits { get => (int)GetValue(DigitsProperty); set => SetValue(DigitsProperty, value); }
        public int Decimals { get => (int)GetValue(DecimalsProperty); set => SetValue(DecimalsProperty, value); }

        /// <summary>Shows the number picker dialog; its value is taken unless it is cancelled.</summary>
        public async Task ShowPickerAsync()
        {
            // A null Value opens the dialog at 0.
            var value = await Mvx.IoCProvider.Resolve<INumberPickerService>().ShowNumberPicker(Value ?? 0, Digits, Decimals, Title);
            // A null result is taken as a cancelled dialog, so Value keeps what it had.
            if (value != null)
            {
                Value = value;
            }
        }

        /// <summary>
        /// With Value 3.5 and Decimals 2 the format is "F2", giving "3.50" (or "3,50" under a
        /// culture with a decimal comma); a null Value leaves the label text null.
        /// </summary>
        private void ShowValue() => _label.Text = Value?.ToString("F" + Decimals, CultureInfo.CurrentCulture);
    }
}
