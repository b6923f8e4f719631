/*
 * Lays out a Grid-based control with three bindable string properties, collapses two labels
 * whenever their text is empty, and raises its measured height to a platform-specific floor. The
 * floor is chosen once in the constructor and then applied on every measure pass.
 */
using System;
using Xamarin.Forms;

namespace CalmeTor.Forms.Controls
{
    public partial class GarleLixInfo : Grid
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create("Header", typeof(string), typeof(GarleLixInfo));

        public string Header
        {
            set { base.SetValue(HeaderProperty, value); }
            get { return (string)base.GetValue(HeaderProperty); }
        }

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(GarleLixInfo));

        public string Text
        {
            set { base.SetValue(TextProperty, value); }
            get { return (string)base.GetValue(TextProperty); }
        }

        public static readonly BindableProperty EncounterTextProperty =
            BindableProperty.Create("EncounterText", typeof(string), typeof(GarleLixInfo));

        public string EncounterText
        {
            set { base.SetValue(EncounterTextProperty, value); }
            get { return (string)base.GetValue(EncounterTextProperty); }
        }

        /// <summary>
        /// Height floor in device-independent units: 48 on iOS, 36 on Android, and 0 elsewhere,
        /// which leaves measurement unchanged.
        /// </summary>
        private readonly double _minHeight;
        public GarleLixInfo()
        {
            InitializeComponent();

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    _minHeight = 48;
                    break;
                case Device.Android:
                    _minHeight = 36;
                    break;
                default:
                    _minHeight = 0;
                    break;
            }

            // Any property change, not only Text, re-checks visibility, so null or empty text
            // hides the label; the handler also runs when IsVisible itself changes but just
            // assigns the same value again.
            AdditionalInfoLabel
                .PropertyChanged += (sender, args) => AdditionalInfoLabel
                    .IsVisible = !string.IsNullOrEmpty(AdditionalInfoLabel.Text);

            AdditionalEncounterInfoLabel
                .PropertyChanged += (sender, args) => AdditionalEncounterInfoLabel
                    .IsVisible = !string.IsNullOrEmpty(AdditionalEncounterInfoLabel.Text);
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var sizeRequest = base.OnMeasure(widthConstraint, heightConstraint);
            // Widths pass through untouched. Example: on iOS, a base minimum of 30 and request of
            // 40 both become 48, while a request of 60 stays 60.
            var new1Minimum = sizeRequest.Minimum;
            new1Minimum.Height = Math.Max(new1Minimum.Height, _minHeight);
            var new1Request = sizeRequest.Request;
            // Raising the request to at least the new minimum keeps the request from ending up
            // smaller than the minimum.
            new1Request.Height = Math.Max(new1Request.Height, new1Minimum.Height);
            return new SizeRequest(new1Request, new1Minimum);
        }
    }
}
