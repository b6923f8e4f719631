/*
 * A content view that registers two bindable properties, a Text string and an ICommand, both
 * two-way with null defaults and no change callbacks, so only the XAML layout can put them to use.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UntitledLabel : ContentView
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(UntitledLabel), null, BindingMode.TwoWay);
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>
		/// Two-way mode lets a command assigned directly on this view flow back to the bound source
		/// property.
		/// </summary>
		public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(UntitledLabel), null, BindingMode.TwoWay);
				public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}
        
		public UntitledLabel ()
		{
			InitializeComponent ();
		}
	}
}
