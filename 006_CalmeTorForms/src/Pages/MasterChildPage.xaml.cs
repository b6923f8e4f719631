/*
 * Declares a content page with two bindable view slots, a master view and a child view, plus a
 * navigation helper built with a reference to the page. Outside code can read the child view
 * through its property but replaces it through SetChildView. The navigation helper is set once, in
 * the constructor, before the XAML content is loaded.
 */
using CalmeTor.Forms.Util;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterChildPage : ContentPage
    {
        public static readonly BindableProperty MasterViewProperty =
            BindableProperty.Create(
                nameof(MasterView),
                typeof(View),
                typeof(MasterChildPage),
                default(View),
                BindingMode.OneWay);

        /// <summary>
        /// Has no property setter and is written through SetChildView; it defaults to null, and
        /// OneWay mode carries values from a binding source into this property.
        /// </summary>
        public static readonly BindableProperty ChildViewProperty =
            BindableProperty.Create(
                nameof(ChildView),
                typeof(View),
                typeof(MasterChildPage),
                default(View),
                BindingMode.OneWay);

        public static readonly BindableProperty ChildNavigationProperty =
            BindableProperty.Create(
                nameof(ChildNavigation),
                typeof(MasterChildNavigation),
                typeof(MasterChildPage),
                default(MasterChildNavigation),
                BindingMode.OneWay);

        public MasterChildPage() 
        {
            // Set before InitializeComponent, so the helper already exists when the XAML-defined
            // content is built.
            ChildNavigation = new MasterChildNavigation(this);
            InitializeComponent();
        }

        public View MasterView
        {
            get => (View) GetValue(MasterViewProperty);
            set => SetValue(MasterViewProperty, value);
        }

        public View ChildView => (View) GetValue(ChildViewProperty);

        public void SetChildView(View view)
        {
            SetValue(ChildViewProperty, view);
        }

        public MasterChildNavigation ChildNavigation
        {
            get => (MasterChildNavigation) GetValue(ChildNavigationProperty);
            private set => SetValue(ChildNavigationProperty, value);
        }
    }
}
