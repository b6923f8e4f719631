/*
 * Code-behind for a XAML page that exposes a bindable Popover property, so XAML or data binding
 * can supply the page's popover.
 */
using CalmeTor.Forms.Popovers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopoverPage
    {
        /// <summary>
        /// No default value is given, so Popover reads null until it is set.
        /// </summary>
        public static readonly BindableProperty PopoverProperty =
            BindableProperty.Create(nameof(Popover), typeof(Popover), typeof(PopoverPage));

        public PopoverPage()
        {
            InitializeComponent();
        }

        public Popover Popover
        {
            get => (Popover) GetValue(PopoverProperty);
            set => SetValue(PopoverProperty, value);
        }
    }
}
