/*
 * Copies HeaderText and DetailText into the inherited Text and Detail each time the binding
 * context changes to a MedicalCaseGarleLixWrapper.
 */
using CalmeTor.Core.ViewModels.Documentation.CaseSelection;
using Xamarin.Forms;

namespace CalmeTor.Forms.Controls
{
    public partial class MedicalCasesListCell : CustomizableTextCell
    {
        public MedicalCasesListCell()
        {
            this.BindingContextChanged += (sender, args) => {
                // Any other or null context is ignored, so the previous text stays.
                if (!(this.BindingContext is MedicalCaseGarleLixWrapper medicalCaseWrapper))
                {
                    //Rather unexpected...
                    return;
                }
                base.Text = medicalCaseWrapper.HeaderText;
                base.Detail = medicalCaseWrapper.DetailText;
            };
        }
    }
}
