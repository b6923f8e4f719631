/*
 * A Grid-based control that exposes a tour, a medical case, an additional-info string and a
 * command as bindable properties. Its constructor hides the contact name label, the contact button
 * and the additional-info label whenever their text is empty. Measurement then enforces a
 * platform-dependent minimum height on both the minimum and the requested size.
 */
using CalmeTor.Core.Models;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentationInfo : Grid
    {
        /// <summary>
        /// Each property is registered as one-way with a null default, and the matching CLR
        /// properties below read and write through these keys.
        /// </summary>
        public static readonly BindableProperty TourProperty = BindableProperty.Create("Tour", typeof(Tour), typeof(DocumentationInfo), null, BindingMode.OneWay, null, null);
        public static readonly BindableProperty MedicalCaseProperty = BindableProperty.Create("MedicalCase", typeof(MedicalCase), typeof(DocumentationInfo), null, BindingMode.OneWay, null, null);
        public static readonly BindableProperty AdditionalInfoProperty = BindableProperty.Create("AdditionalInfo", typeof(string), typeof(DocumentationInfo), null, BindingMode.OneWay, null, null);
        public static readonly BindableProperty ButtonCommandProperty = BindableProperty.Create("ButtonCommand", typeof(ICommand), typeof(DocumentationInfo), null, BindingMode.OneWay, null, null);

        /// <summary>
        /// This is assigned once in the constructor from the runtime platform and acts as a floor
        /// in OnMeasure.
        /// </summary>
        readonly double _minHeight;

        public DocumentationInfo()
        {
            InitializeComponent();

            // The contact name label and the contact button are shown together only while the
            // label has non-empty text. Changes to any other label property are ignored.
            ContactNameLabel.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName != "Text")
                    return;

                var isVisible = !string.IsNullOrEmpty(ContactNameLabel.Text);
                ContactNameLabel.IsVisible = isVisible;
                ContactButton.IsVisible = isVisible;
            };

            // The floor is 48 on iOS and 36 on Android. Any other platform gets 0, which adds no
            // floor.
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


            // Unlike the handler above, this one re-evaluates on every property change of the
            // label, not only on Text.
            AdditionalInfoLabel.PropertyChanged += (sender, args) =>
            {
                var isVisible = !string.IsNullOrEmpty(AdditionalInfoLabel.Text);
                AdditionalInfoLabel.IsVisible = isVisible;
            };
        }

        public Tour Tour
        {
            get { return (Tour)GetValue(TourProperty); }
            set { SetValue(TourProperty, value); }
        }

        public MedicalCase MedicalCase
        {
            get { return (MedicalCase)GetValue(MedicalCaseProperty); }
            set { SetValue(MedicalCaseProperty, value); }
        }

        public string AdditionalInfo
        {
            get { return (string)GetValue(AdditionalInfoProperty); }
            set { SetValue(AdditionalInfoProperty, value); }
        }

        public ICommand ButtonCommand
        {
            get { return (ICommand)GetValue(ButtonCommandProperty); }
            set { SetValue(ButtonCommandProperty, value); }
        }

        /// <summary>
        /// The floor is applied to the minimum first, and the request is then lifted to at least
        /// that minimum. For example, on Android with a base minimum of 20 and a request of 30,
        /// both become 36.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var measure = base.OnMeasure(widthConstraint, heightConstraint);
            var minSize = measure.Minimum;
            minSize.Height = Math.Max(minSize.Height, _minHeight);

            var reqSize = measure.Request;
            reqSize.Height = Math.Max(reqSize.Height, minSize.Height);
            return new SizeRequest(reqSize, minSize);
        }
    }
}
