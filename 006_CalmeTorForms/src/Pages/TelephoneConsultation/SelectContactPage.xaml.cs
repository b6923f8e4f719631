/*
 * Builds the contact selection page and adds the default toolbar menu; [PresentedAsMaster] lets
 * the master-child presenter show it in a tablet's left column.
 */
using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Services;
using MvvmCross;
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages.TelephoneConsultation
{
    [PresentedAsMaster]
    public partial class SelectContactPage : ContentPage
    {
        public SelectContactPage()
        {
            InitializeComponent();
            Mvx.IoCProvider.Resolve<IToolbarService>().AddDefaultMenu(this, true, true, true, true, true, true, true);
        }
    }
}
