/*
 * A cell whose compiled XAML layout is set up in the constructor and which exposes two bindable
 * string properties, Title and Text, for that layout or for callers to bind to. Both default to
 * null and bind one-way unless a binding specifies otherwise.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelHeadCell : ViewCell
    {
        public LabelHeadCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered under the name "Title", which must match the CLR property so that bindings
        /// resolve.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            propertyName: "Title",
            returnType: typeof(string),
            declaringType: typeof(LabelHeadCell),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay);

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(LabelHeadCell),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
