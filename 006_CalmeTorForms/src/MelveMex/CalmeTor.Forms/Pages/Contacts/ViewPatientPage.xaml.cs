using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Pages.Encounters.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Contacts
{
    [PresentedAsChild]
    public partial class ViewPatientPage : ContentPage
    {
    }
}
