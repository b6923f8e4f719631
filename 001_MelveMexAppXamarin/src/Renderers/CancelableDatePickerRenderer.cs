/*
 * Shows an Android date dialog for a Xamarin.Forms DatePicker and writes the chosen date back to
 * the element. When the element attaches, the native control becomes an EditText that cannot be
 * edited and cannot take focus, and a click on it opens the dialog. The renderer is the dialog's
 * own date-set listener, so both OnDateSet and the neutral "today" button pass through SetDate.
 * For a NullableDatePicker, the dialog uses its nullable value, its default date and its min/max
 * bounds; any other DatePicker uses its plain Date with the widest DateTime range. The text is
 * refreshed whenever Date or Format changes.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Widget;
using CalmeTor.Forms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Runtime;
using AView = Android.Views.View;
using DatePicker = Xamarin.Forms.DatePicker;

namespace CalmeTor.Droid.Renderers
{
    /// <summary>
    /// Renders a <see cref="NullableDatePicker"/>.
    /// </summary>
    public class CancelableDatePickerRenderer : ViewRenderer<DatePicker, EditText>, DatePickerDialog.IOnDateSetListener
    {
        private readonly Context _context;

        /// <inheritdoc />
        public CancelableDatePickerRenderer(Context context) : base(context)
        {
            _context = context;
        }

        /// <inheritdoc />
        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> args)
        {
            SetNativeControl(new EditText(_context));
            Control.Click += ControlClick;
            // Removing the key listener and turning off focus keep the soft keyboard closed, so
            // the click-opened dialog is the only way to change the value.
            Control.KeyListener = null;
            Control.Focusable = false;
            UpdateElementText();
        }

        /// <inheritdoc />
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(sender, args);
            // Only Date and Format affect the shown text; every other property change stops after
            // the base handling.
            if (args.PropertyName != DatePicker.DateProperty.PropertyName && args.PropertyName != DatePicker.FormatProperty.PropertyName)
                return;
            UpdateElementText();
        }

        /// <summary>
        /// Updates the text in the text field.
        /// </summary>
        protected void UpdateElementText()
        {
            // The text always comes from Date, even for a NullableDatePicker, so it follows
            // whatever that control keeps in Date.
            Control.Text = Element.Date.ToString(Element.Format);
        }

        private void ControlClick(object sender, EventArgs args)
        {
            ShowDatePicker();
        }

        private void ShowDatePicker()
        {
            DateTime currentValue;
            DateTime minValue, maxValue;

            if (Element is NullableDatePicker nullableDatePicker)
            {
                // The dialog opens on NullableDate, or on DefaultDate if that is null, or on today
                // if both are null; .Date drops the time of day.
                currentValue = (nullableDatePicker.NullableDate ?? nullableDatePicker.DefaultDate ?? DateTime.Today).Date;
                minValue = nullableDatePicker.MinimumDate;
                maxValue = nullableDatePicker.MaximumDate;
            }
            else
            {
                currentValue = Element.Date;
                minValue = DateTime.MinValue;
                maxValue = DateTime.MaxValue;
            }

            // Android months are zero-based, so March (3) is passed as 2, and OnDateSet adds the 1
            // back.
            var dialog = new DatePickerDialog(_context, this, currentValue.Year, currentValue.Month - 1, currentValue.Day);
            // MinDate and MaxDate expect milliseconds since the Unix epoch, so both bounds go
            // through ConvertToMillisecondsTimeStamp first.
            dialog.DatePicker.MinDate = ConvertToMillisecondsTimeStamp(minValue);
            dialog.DatePicker.MaxDate = ConvertToMillisecondsTimeStamp(maxValue);
            // The neutral button sets today's date straight through SetDate and closes the dialog,
            // so OnDateSet is not called for it.
            dialog.SetButton((int)DialogButtonType.Neutral, "Heute", (sender, args) =>
            {
                SetDate(DateTime.Today);
                dialog.Dismiss();
            });
            dialog.Show();
        }

        private long ConvertToMillisecondsTimeStamp(DateTime value)
        {
            var zeroDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // DateTime subtraction ignores Kind, so any value is counted as if it were UTC; a date
            // before 1970, such as DateTime.MinValue, gives a negative count.
            return (long)((value - zeroDateTime).TotalMilliseconds);
        }

        /// <inheritdoc />
        public void OnDateSet(Android.Widget.DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // Called by the dialog when the user confirms; monthOfYear is zero-based, so 0 becomes
            // January.
            SetDate(new DateTime(year, monthOfYear + 1, dayOfMonth));
        }

        /// <summary>
        /// Sets the date.
        /// </summary>
        /// <param name="date"></param>
        protected void SetDate(DateTime date)
        {
            // Picks the target the same way ShowDatePicker picked its source: NullableDate for a
            // NullableDatePicker, DateProperty for any other picker.
            if (Element is NullableDatePicker nullableDatePicker)
            {
                nullableDatePicker.NullableDate = date;
            }
            else
            {
                Element.SetValue(DatePicker.DateProperty, date);
            }
        }
    }
}
