using CalmeTor.Forms.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Contacts
{
    /// <summary>
    /// ViewPatientPage.
    /// </summary>
    /// <seealso cref="T:Xamarin.Forms.ContentPage" />
    [PresentedAsChild]
    [XamlFilePath("Pages\\Contacts\\ViewPatientPage.xaml")]
    public partial class ViewPatientPage : ContentPage
    {
    }
}
