/*
 * Sets up the patient list page: once its XAML is loaded, it fills the toolbar with the shared
 * default menu and puts two patient actions in front of it. Each action passes a tap on to a
 * command of the page's binding context.
 */
using System.CodeDom.Compiler;
using CalmeTor.Core.Resources;
using CalmeTor.Core.ViewModels.Contacts;
using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Controls;
using CalmeTor.Forms.Services;
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Contacts
{
    [PresentedAsMaster]
    public partial class PatientsListPage : ContentPage, IPageWithToolbar
    {
        public PatientsListPage()
        {
            this.InitializeComponent();
            AddToolbarItemsToPage(this);
        }
        
        public void AddToolbarItemsToPage(Page page)
        {
            // The default menu is added first so that the two inserts below land ahead of its
            // items.
            Mvx.IoCProvider.Resolve<IToolbarService>()
                .AddDefaultMenu(page, true, true, true, true, true, true, true);
            
            // Both items are inserted at index 0, so "Neu" ends up first and "Aus Karte" second.
            // The cast runs only on tap, so BindingContext must be a PatientsListViewModel by
            // then.
            page.ToolbarItems.Insert(0, 
                new ToolbarItem(
                    "Aus Karte",
                    "add_smartcard_24dp.png",
                    () =>
                    {
                        ((PatientsListViewModel) page.BindingContext).ImportEhealthCardCommand.Execute(null);
                    },
                        ToolbarItemOrder.Primary));

            page.ToolbarItems.Insert(0, new ToolbarItem(
                "Neu",
                "ic_person_add_white_24dp.png",
                () =>
                {
                    ((PatientsListViewModel) page.BindingContext).CreatePatientCommand.Execute(null);
                },
                ToolbarItemOrder.Primary));
        }
    }
}
