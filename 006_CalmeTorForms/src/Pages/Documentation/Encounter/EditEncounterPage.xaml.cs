/*
 * Page code-behind that builds its XAML content, then has a toolbar service from the MvvmCross
 * container add a default menu to this page.
 */
using CalmeTor.Forms.Attributes;
using CalmeTor.Forms.Services;
using MvvmCross;
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages.Documentation.Encounter
{
	/// <summary>
	/// The edit encounter page.
	/// </summary>
	[PresentedAsChild]
	public partial class EditEncounterPage : ContentPage
	{
		public EditEncounterPage()
		{
			InitializeComponent();
			// The seven boolean flags are passed by position, so their meaning follows
			// IToolbarService.AddDefaultMenu's parameter order.
			Mvx.IoCProvider.Resolve<IToolbarService>().AddDefaultMenu(this, false, true, true, true, true, true, true);
		}
	}
}
