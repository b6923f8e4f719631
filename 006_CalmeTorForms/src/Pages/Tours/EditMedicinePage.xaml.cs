/*
 * Defines a compiled XAML page, marked to be presented as a child, whose constructor builds its UI
 * and then adds the default toolbar menu through a container-resolved service.
 */
using CalmeTor.Forms.Attributes;
using CalmeTor.Core.ViewModels.Tours;
using CalmeTor.Forms.Services;
using MvvmCross;
using MvvmCross.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Tours
{
    [PresentedAsChild]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditMedicinePage : ContentPage
    {

        public EditMedicinePage()
        {
            InitializeComponent();

		    // Runs after InitializeComponent, so the menu is added to a fully built page; all
		    // seven flags are passed as true.
		    Mvx.IoCProvider.Resolve<IToolbarService>().AddDefaultMenu(this, true, true, true, true, true, true, true);
		}

    }
}
