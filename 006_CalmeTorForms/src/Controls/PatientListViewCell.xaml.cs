/*
 * Shows one patient row. The constructor subscribes to binding-context changes, and each time a
 * PatientGarleLixWrapper arrives, the handler styles the Name and Details labels and fills them
 * from it.
 */
using CalmeTor.Core.ViewModels.Documentation.CaseSelection;
using Xamarin.Forms;

namespace CalmeTor.Forms.Controls
{
    public partial class PatientListViewCell : ContentView
    {
        public PatientListViewCell()
        {
            InitializeComponent();

            BindingContextChanged += (sender, args) =>
            {
                // A null context or any other type returns early, so the labels keep whatever text
                // and styling they last had.
                if (!(BindingContext is PatientGarleLixWrapper Patient))
                    return;

                Name.FontAttributes = FontAttributes.Bold;
                Name.TextColor = Color.Black;
                Name.Text = Patient.PatientNameWithComma;
                Details.TextColor = Color.Gray;
                Details.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                Details.Text = Patient.DetailText;
            };
        }
    }

}
