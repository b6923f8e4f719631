/*
 * Code-behind for a content page whose XAML is compiled at build time, tagged with
 * PresentedAsMaster.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using CalmeTor.Core.Resources;


namespace CalmeTor.Forms.Pages
{
    [CalmeTor.Forms.Attributes.PresentedAsMaster]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginStatusPage : ContentPage
    {
        #region Constructors
        public LoginStatusPage()
        {
            // Builds the XAML-declared controls; named elements stay null until this call runs.
            InitializeComponent();
        }
        #endregion
    }
}
