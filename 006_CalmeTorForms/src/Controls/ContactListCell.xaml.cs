/*
 * Whenever its binding context becomes a contact wrapper, this text cell shows the patient's name
 * and the wrapper's detail text.
 */
using CalmeTor.Core.ViewModels.BaseClasses;

namespace CalmeTor.Forms.Controls {
    public class ContactListCell : CustomizableTextCell {
        public ContactListCell() {
            BindingContextChanged += (sender, args) => {
                // Null or any other context type returns early and leaves the previous Text and
                // Detail in place.
                if (!(BindingContext is ContactListViewModelBase.ContactWrapper wrapper)) return;

                Text   = wrapper.MedicalCase.Patient.NameWithComma;
                Detail = wrapper.DetailText;
            };
        }
    }
}
