/*
 * Builds the service type page; [PresentedAsChild] lets tablets show it in a master-child page's
 * right column.
 */
using CalmeTor.Forms.Attributes;
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages.Tours
{
    [PresentedAsChild]
    public partial class SelectServiceTypePage : ContentPage
    {
        public SelectServiceTypePage()
        {
            InitializeComponent();
        }
    }
}
