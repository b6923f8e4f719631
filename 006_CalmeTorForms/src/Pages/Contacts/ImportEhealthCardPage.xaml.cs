/*
 * Xamarin.Forms page whose entire user interface is defined in its paired XAML markup.
 */
using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Controls;
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages.Contacts
{
    [PresentedAsChild]
    public partial class ImportEhealthCardPage : ContentPage
    {
        public ImportEhealthCardPage()
        {
            // Builds the XAML layout; named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
