/*
 * Code-behind for a Xamarin.Forms page whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Documentation.Practitioner
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PractitionerListPage : ContentPage
    {
        public PractitionerListPage ()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent ();
        }
    }
}
