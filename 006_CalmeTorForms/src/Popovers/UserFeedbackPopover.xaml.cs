/*
 * Builds a popover from compiled XAML, then removes focus from its Entry and Editor controls.
 */
using System.ComponentModel;

using Xamarin.CommunityToolkit.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Popovers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserFeedbackPopover : Popover
    {
        public UserFeedbackPopover()
        {
            InitializeComponent();

            // Runs after InitializeComponent, which creates the XAML-declared controls.
            Entry.Unfocus();
            Editor.Unfocus();
        }
    }
}
