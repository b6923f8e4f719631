/*
 * Shows one patient row in the contacts list. The constructor subscribes to binding-context
 * changes, and each time a PatientsListViewModel.PatientWrapper arrives, the handler styles the
 * Name and Details labels and fills them from it.
 */
using CalmeTor.Core.ViewModels.Contacts;
using Xamarin.Forms;

namespace CalmeTor.Forms.Controls
{
    public partial class PatientsListViewCell : ContentView
    {
        public PatientsListViewCell()
        {
            InitializeComponent();

            BindingContextChanged += (sender, args) =>
            {
                // A null context or any other type returns early and leaves both labels unchanged.
                if (!(BindingContext is PatientsListViewModel.PatientWrapper patient))
                    return;

                Name.FontAttributes = FontAttributes.Bold;
                Name.TextColor = Color.Black;
                // The name comes from the wrapped Patient object, but the detail line comes from
                // the wrapper itself.
                Name.Text = patient.Patient.NameWithComma;
                Details.TextColor = Color.Gray;
                Details.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                Details.Text = patient.DetailText;
            };
        }
    }

}
