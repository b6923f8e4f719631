/*
 * Defines a Xamarin.Forms page whose content comes entirely from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Documentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentationPage : ContentPage
    {
        public DocumentationPage()
        {
            // Builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
