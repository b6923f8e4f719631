using CalmeTor.Forms.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Contacts
{
    /// <summary>
    /// ViewPatientPage.
    /// </summary>
    /// <seealso cref="T:Xamarin.Forms.ContentPage" />
    [XamlFilePath("Pages\\Contacts\\ViewPatientPage.xaml")]
    public partial class ViewPatientPage : ContentPage
    {
        /// <summary>The template of a care case: the page's own medical-case section.</summary>
        private sealed class MedicalCaseItemTemplate
        {
            /// <summary>
            /// Must be set before LoadDataTemplate runs, because the call goes through it.
            /// </summary>
            internal ViewPatientPage root;

            /// <summary>
            /// Medical-case cells get their content from the page's own LoadDataTemplate.
            /// </summary>
            internal object LoadDataTemplate() => root.LoadDataTemplate();
        }

        private sealed partial class InsurantItemTemplate
        {
            internal ViewPatientPage root;
        }
    }
}
