/*
 * Displays a tour summary as a Grid whose XAML-defined labels and button are fed through four
 * bindable properties: a tour, a medical case, free additional text and a command for the button.
 * Two property-change handlers hide the patient name label together with the contact button, and
 * the additional info label, whenever their text is null or empty. Measurement keeps the control
 * at least a platform-specific minimum height, chosen once in the constructor.
 */
using System;
using System.Windows.Input;
using CalmeTor.Core.Models;
using CalmeTor.Forms.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalmeTor.Core;
using CalmeTor.Forms;
using InputCommand = System.Windows.Input.ICommand;


namespace CalmeTor.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TourInfo : Grid
    {
        public static readonly BindableProperty TourProperty =
            BindableProperty.Create(nameof(Tour), typeof(Tour), typeof(TourInfo));

        public static readonly BindableProperty MedicalCaseProperty =
            BindableProperty.Create(nameof(MedicalCase), typeof(MedicalCase), typeof(TourInfo));

        public static readonly BindableProperty AdditionalInfoProperty =
            BindableProperty.Create(nameof(AdditionalInfo), typeof(string), typeof(TourInfo));

        public static readonly BindableProperty ButtonCommandProperty =
            BindableProperty.Create(nameof(ButtonCommand), typeof(InputCommand), typeof(TourInfo));

        private readonly double _minHeight;

        public TourInfo()
        {
            InitializeComponent();
            // Only Text changes matter here; a null or empty name also hides the contact button,
            // so the button is shown only while a name is shown.
            PatientNameLabel.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName != nameof(Label.Text))
                {
                    return;
                }

                var isVisible = !string.IsNullOrEmpty(PatientNameLabel.Text);
                PatientNameLabel.IsVisible = isVisible;
                ContactButton.IsVisible = isVisible;
            };

            // The height floor is 48 on iOS, 36 on Android and 0 elsewhere, where it leaves a
            // non-negative measured height unchanged.
            _minHeight = Device.RuntimePlatform switch {
                Device.iOS => 48,
                Device.Android => 36,
                _ => 0
            };

            // This handler reacts to every property change on the label, not only Text, and
            // recomputes visibility each time.
            AdditionalInfoLabel.PropertyChanged += (sender, args) =>
            {
                AdditionalInfoLabel.IsVisible = !string.IsNullOrEmpty(AdditionalInfoLabel.Text);
            };
        }

        public Tour Tour
        {
            get => (Tour) GetValue(TourProperty);
            set => SetValue(TourProperty, value);
        }

        public MedicalCase MedicalCase
        {
            get => (MedicalCase) GetValue(MedicalCaseProperty);
            set => SetValue(MedicalCaseProperty, value);
        }

        public string AdditionalInfo
        {
            get => (string) GetValue(AdditionalInfoProperty);
            set => SetValue(AdditionalInfoProperty, value);
        }

        public InputCommand ButtonCommand
        {
            get => (InputCommand) GetValue(ButtonCommandProperty);
            set => SetValue(ButtonCommandProperty, value);
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var result = base.OnMeasure(widthConstraint, heightConstraint);
            // Size is a struct, so these copies are edited and packed into a new SizeRequest. For
            // example, on Android a measured minimum of 20 and request of 30 both become 36, while
            // a request of 60 stays 60.
            var minimum = result.Minimum;
            minimum.Height = Math.Max(minimum.Height, _minHeight);
            var request = result.Request;
            request.Height = Math.Max(request.Height, minimum.Height);
            return new SizeRequest(request, minimum);
        }
    }
}
