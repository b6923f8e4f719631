using CalmeTor.Core.ViewModels.Documentation.Mios;
using CalmeTor.Forms.Attributes;
using Sentry;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Documentation
{
    public partial class EditPatientDocumentationPage : ContentPage {
    }
}
