/*
 * Builds a horizontal row of 0–9 wheel pickers, one per digit, for entering a fixed-point decimal.
 * The constructor stores the digit counts and the initial value. SetupNumberPickers splits that
 * value into whole-number digits, filled from right to left, and fractional digits, filled from
 * left to right, with the culture's decimal separator placed between the two groups. Value reads
 * the wheels back in order as one integer and divides it by ten once for each decimal place.
 */
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace CalmeTor.Droid.Services.NumberPicker
{
    /// <summary>
    /// Implements the dialog of the <see cref="NumberPickerService"/>.
    /// </summary>
    internal sealed class NumberPickerView : LinearLayout
    {
        private readonly int _digits;
        private readonly int _decimals;
        private readonly decimal _initialValue;
        /// <summary>
        /// Holds the whole-number wheels and then the decimal wheels, most significant first, and
        /// Value depends on that order; the separator TextView is not part of it.
        /// </summary>
        private IEnumerable<Android.Widget.NumberPicker> _pickers;

        /// <summary>
        /// Constructs a new <see cref="NumberPickerView"/>.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="initialValue"></param>
        /// <param name="digits"></param>
        /// <param name="decimals"></param>
        public NumberPickerView(Context context, decimal initialValue, int digits, int decimals): base(context)
        {
            _initialValue = initialValue;
            _digits = digits;
            _decimals = decimals;

            Orientation = Orientation.Horizontal;
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            Focusable = false;
            FocusableInTouchMode = false;

            SetPadding(16, 16, 16, 16);
            SetGravity(GravityFlags.CenterHorizontal);
            SetupNumberPickers();
        }

        /// <summary>
        /// Get the current value of the number picker.
        /// </summary>
        public decimal Value
        {
            get
            {
                decimal value = 0;
                foreach (var numberPicker in _pickers)
                {
                    // Example: with 2 digits and 1 decimal, wheels 1, 2, 5 build 125, and the loop
                    // below divides it to 12.5.
                    value *= 10;
                    value += numberPicker.Value;
                }
                for (int i = 0; i < _decimals; i++)
                {
                    value /= 10;
                }

                return value;
            }
        }

        private void SetupNumberPickers()
        {
            // Width 0 with weight 1 makes every wheel and the separator share the row width
            // equally; the same LayoutParams instance is reused for all of them.
            var parameters = new LayoutParams(0, LayoutParams.MatchParent, 1);
            var numberPickers = new Android.Widget.NumberPicker[_digits + _decimals];
            // The cast truncates toward zero, and whole-number digits beyond _digits are dropped:
            // 123 shown with 2 digits gives wheels 2, 3.
            var value = (int)_initialValue;
            var decimalRest = _initialValue - value;
            // Fills from the least significant digit, so the last whole-number wheel gets value %
            // 10 before value is divided by 10.
            for (var i = _digits - 1; i >= 0; i--)
            {
                var numberPicker = new Android.Widget.NumberPicker(Context)
                {
                    MinValue = 0,
                    MaxValue = 9,
                    Value = value % 10,
                    LayoutParameters = parameters,
                    DescendantFocusability = DescendantFocusability.BlockDescendants
                };
                value /= 10;
                numberPickers[i] = numberPicker;
            }

            for (int i = 0; i < _digits; i++)
            {
                AddView(numberPickers[i]);
            }

            if (_decimals > 0)
            {
                AddView(new TextView(Context)
                {
                    Text = CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator,
                    LayoutParameters = parameters,
                    Gravity = GravityFlags.Center
                });
            }

            for (int i = 0; i < _decimals; i++)
            {
                // The cast applies before %: for 12.34 with 2 decimals, the rest 0.34 becomes 3.4,
                // giving wheel 3, then 34, giving wheel 4.
                decimalRest *= 10;
                var numberPicker = new Android.Widget.NumberPicker(Context)
                {
                    MinValue = 0,
                    MaxValue = 9,
                    Value = (int)decimalRest % 10,
                    LayoutParameters = parameters,
                    DescendantFocusability = DescendantFocusability.BlockDescendants
                };
                numberPickers[_digits + i] = numberPicker;
                AddView(numberPicker);
            }

            _pickers = numberPickers;
        }
    }
}
