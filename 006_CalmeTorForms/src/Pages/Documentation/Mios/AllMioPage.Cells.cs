/*
 * Binds the page to its view model, reloads the view model's data whenever the page width changes,
 * and saves when the page disappears. Static factory methods build the list cells. Each cell binds
 * its properties by path to the item it displays, so every item needs those property names. The
 * open-button factory is an instance method because it looks up a button style through FindStyle,
 * which searches the page's resources before the application's.
 */
using CalmeTor.Core.ViewModels.Documentation.Mios;
using CalmeTor.Forms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Documentation.Mios
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	[XamlFilePath ("Pages\\Documentation\\Mios\\AllMioPage.xaml")]
	public partial class AllMioPage : ContentPage
	{
		/// <summary>
		/// Set by the view-model constructor. Both lifecycle handlers read it.
		/// </summary>
		private AllMioViewModel _viewModel;
		private string _entered;

		public AllMioPage (AllMioViewModel viewModel) : this ()
		{
			// Assigning one instance to both BindingContext and the field means page bindings and
			// the lifecycle handlers share the same view model.
			BindingContext = _viewModel = viewModel; 
		}

		protected override async void OnPropertyChanged (string propertyName = null)
		{
			base.OnPropertyChanged (propertyName);
			// Width changes when the page is first laid out and again on any later resize, such as
			// a rotation, so the load runs each of those times.
			if (propertyName == VisualElement.WidthProperty.PropertyName)
			{
				await _viewModel.LoadMioDataData ();
			}
		}

		protected override async void OnDisappearing ()
		{
			// The save is awaited before base.OnDisappearing runs. Because the method is async
			// void, the caller does not wait for either step.
			await _viewModel.SaveMio ();

			base.OnDisappearing ();
		}

		private static object CreateMultiChoiceCell ()
		{
			var cell = new MultiChoiceCell ();
			// These paths resolve against each cell's own BindingContext, which is the list item,
			// not the page's view model.
			cell.SetBinding (MultiChoiceCell.ItemsSourceProperty, "Selections");
			cell.SetBinding (MultiChoiceCell.TextProperty, "MioPropertyNameGerman");
			cell.SetBinding (MultiChoiceCell.MultichoiceTitleProperty, "MioPropertyNameGerman");
			cell.SetBinding (MultiChoiceCell.InfoButtonCommandProperty, "ShowInfoCommand");
			cell.SetBinding (MultiChoiceCell.HistoryButtonCommandProperty, "ShowHistoryCommand");
			return cell;
		}

		private static object CreatePickerRadioCell ()
		{
			var cell = new PickerRadioCell ();
			cell.SetBinding (PickerRadioCell.ItemsSourceProperty, "Selections");
			cell.SetBinding (PickerRadioCell.SelectedItemProperty, "Selection");
			cell.SetBinding (PickerRadioCell.TextProperty, "MioPropertyNameGerman");
			cell.SetBinding (PickerRadioCell.TitleProperty, "MioPropertyNameGerman");
			cell.SetBinding (PickerRadioCell.InfoButtonCommandProperty, "ShowInfoCommand");
			cell.SetBinding (PickerRadioCell.HistoryButtonCommandProperty, "ShowHistoryCommand");
			return cell;
		}

		private object CreateOpenButtonCell ()
		{
			var button = new Button ();
			button.SetBinding (Button.CommandProperty, "OpenCommand");
			// FindStyle returns null when the key is in neither dictionary, and the button then
			// keeps its default style.
			button.Style = FindStyle ("DefaultButton");
			button.SetBinding (Button.TextProperty, "ValueDescription");
			button.Margin = new Thickness (15, 12);

			return new ViewCell { View = button };
		}

		private static object CreateShowMessageCell ()
		{
			// The message and topics cells share one image-button layout and differ only in the
			// bound command path.
			return CreateListImageButtonCell ("ShowMessageCommand");
		}

		private static object CreateTopicsListCell ()
		{
			return CreateListImageButtonCell ("ShowtopicslistCommand");
		}

		private static object CreateListImageButtonCell (string commandPath)
		{
			var imageButton = new ImageButton ();
			imageButton.SetBinding (ImageButton.CommandProperty, commandPath);
			// Converts the file name the same way XAML converts an ImageSource attribute string.
			imageButton.Source = (ImageSource)new ImageSourceConverter ().ConvertFromInvariantString ("list.png");
			imageButton.HorizontalOptions = LayoutOptions.End;
			imageButton.VerticalOptions = LayoutOptions.CenterAndExpand;
			imageButton.HeightRequest = 30;
			imageButton.WidthRequest = 30;
			imageButton.Margin = new Thickness (5);

			return new ViewCell { View = imageButton };
		}

		private static object CreateNamedButtonCell ()
		{
			var button = new Button ();
			button.SetBinding (Button.TextProperty, "Name");
			button.SetBinding (Button.CommandProperty, "ButtonOnClickedCommand");

			return new ViewCell { View = button };
		}

		private Style FindStyle (string key)
		{
			// Page resources are checked first, so a page-level style overrides an application
			// style with the same key. A non-Style value under the key throws on the cast.
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return (Style)value;

			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue (key, out value))
				return (Style)value;

			return null;
		}
	}
}
