/*
 * Builds a page marked PresentedAsChild whose toolbar shows two page-specific items ahead of the
 * shared default menu.
 */
using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Services;
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Tours
{
    [PresentedAsChild]
    public partial class NewVisitPage : ContentPage
    {
        public NewVisitPage()
        {
            this.InitializeComponent();
            Mvx.IoCProvider.Resolve<IToolbarService>().AddDefaultMenu(this, true, true, true, true, true, true, true);

            // Each insert goes to index 0, so the later "Neu" ends up first and "Aus Karte"
            // second.
            this.ToolbarItems.Insert(0, new ToolbarItem("Aus Karte", "add_smartcard_24dp.png", () => { }, ToolbarItemOrder.Default, 0));
            this.ToolbarItems.Insert(0, new ToolbarItem("Neu", "ic_person_add_white_24dp.png", () => { }, ToolbarItemOrder.Default, 0));
        }
    }
}
