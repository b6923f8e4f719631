/*
 * A Popover subclass whose layout is defined in XAML and compiled at build time.
 */
using CalmeTor.Forms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Popovers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryPopover : Popover
    {
        public HistoryPopover()
        {
            // Named XAML elements stay null until this call builds the layout.
            InitializeComponent();
        }
    }
}
