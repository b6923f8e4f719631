/*
 * Builds the cell for each group header in the list: a one-cell grid with the item's Title label
 * and StateIcon image, where a single tap runs the page's RefreshItemsCommand with the bound item
 * as its parameter.
 */
using Xamarin.Forms;
using CalmeTor.Core.ViewModels.Documentation.Mios;

namespace CalmeTor.Forms.Pages.Documentation.Mios
{
    public partial class AllMioPage : ContentPage
    {
        private object LoadDataTemplate()
        {
            var grid = new Grid();

            var tapGesture = new TapGestureRecognizer();
            // The command is read from the BindingContext of the element named Page, since the
            // cell's own context is the item passed below through ".".
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RefreshItemsCommand", source: FindByName("Page")));
            tapGesture.NumberOfTapsRequired = 1;
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tapGesture);

            var isIos = Device.RuntimePlatform == Device.iOS;

            object textColor;
            // Page resources win; the application dictionary is only the fallback.
            if (!Resources.TryGetValue("DocumentationAppColor", out textColor))
            {
                textColor = Application.Current.Resources["DocumentationAppColor"];
            }

            // iOS gets a fixed size of 24 and one truncated line, while other platforms use the
            // named Large size and wrap.
            var itemText = new Label
            {
                Margin = new Thickness(4.0, 8.0),
                TextColor = (Color)textColor,
                FontSize = isIos ? 24.0 : Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = isIos ? LayoutOptions.FillAndExpand : LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = isIos ? LineBreakMode.TailTruncation : LineBreakMode.WordWrap,
                Padding = new Thickness(0.0, 0.0, 5.0, 0.0),
            };
            itemText.SetBinding(Label.TextProperty, new Binding("Title"));
            grid.Children.Add(itemText);

            var stateIcon = new Image
            {
                Margin = new Thickness(0.0, 8.0, 4.0, 2.0),
            };
            stateIcon.SetBinding(Image.SourceProperty, new Binding("StateIcon"));
            // Both children share the grid's only cell, so End places the icon at the trailing
            // edge over the label.
            stateIcon.HorizontalOptions = LayoutOptions.End;
            grid.Children.Add(stateIcon);

            return new ViewCell
            {
                View = grid,
            };
        }
    }
}
