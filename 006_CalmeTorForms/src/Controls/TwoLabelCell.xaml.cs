/*
 * A table cell that shows two strings side by side: setting Text or RightText, whether from code
 * or through a binding, runs a static change callback that copies the new string into the matching
 * label, LeftLabel or RightLabel, which InitializeComponent creates from the XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TwoLabelCell : ViewCell
    {
        /// <summary>
        /// The default is null with two-way binding; the changed callback runs only when the stored
        /// value actually changes.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(TwoLabelCell), null, BindingMode.TwoWay, null, OnTextChanged);
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
		
		public static readonly BindableProperty RightTextProperty = BindableProperty.Create("RightText", typeof(string), typeof(TwoLabelCell), null, BindingMode.TwoWay, null, OnRightTextChanged);
		public string RightText
		{
			get { return (string)GetValue(RightTextProperty); }
			set { SetValue(RightTextProperty, value); }
		}
		
		/// <summary>
		/// The null-conditional chain skips the copy while the labels are still null, and the
		/// constructor does not copy the value again afterwards.
		/// </summary>
		private static void OnTextChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
		    (bindable as TwoLabelCell)?.LeftLabel?.SetValue(Label.TextProperty, (string)newvalue);
        }
        
        private static void OnRightTextChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
		    (bindable as TwoLabelCell)?.RightLabel?.SetValue(Label.TextProperty, (string)newvalue);
        }

        public TwoLabelCell()
        {
            InitializeComponent();
        }
    }
}
