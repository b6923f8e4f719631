// Stand-in for Xamarin.CommunityToolkit.Markup (the fluent helpers that set bindings, grid cells and resources in code)
// and the Expander of Xamarin.CommunityToolkit.UI.Views.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Markup
{
    public static class ElementExtensions
    {
        public static TBindable Bind<TBindable>(this TBindable bindable, BindableProperty targetProperty, string path = Binding.SelfPath, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
            where TBindable : BindableObject
        {
            bindable.SetBinding(targetProperty, new Binding(path, mode, converter, converterParameter, stringFormat, source));
            return bindable;
        }

        public static TView Row<TView>(this TView view, int row) where TView : View
        {
            Grid.SetRow(view, row);
            return view;
        }

        public static TView Column<TView>(this TView view, int column) where TView : View
        {
            Grid.SetColumn(view, column);
            return view;
        }

        public static TView ColumnSpan<TView>(this TView view, int span) where TView : View
        {
            view.SetValue(Grid.ColumnSpanProperty, span);
            return view;
        }

        public static TElement DynamicResource<TElement>(this TElement element, BindableProperty property, string key) where TElement : Element
        {
            element.SetDynamicResource(property, key);
            return element;
        }
    }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>A header that shows or hides its content.</summary>
    public class Expander : ContentView
    {
        /// <summary>
        /// Nothing in this stub reacts to a tap on the header, unlike the toolkit's Expander, which
        /// toggles IsExpanded when its header is tapped and animates the change. Here only setting
        /// IsExpanded changes anything, and then only which logical children are reported and the
        /// content's parent.
        /// </summary>
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) =>
            {
                // the content shown again takes up the expander's binding context
                if ((bool)n && ((Expander)b).Content is View content)
                {
                    content.Parent = (Element)b;
                }
            });

        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander),
            propertyChanged: (b, o, n) => ((View)n).Parent = (Element)b);

        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
        public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

        /// <summary>The header, and below it the content while expanded.</summary>
        public override IEnumerable<Element> LogicalChildren => new Element[] { Header }.Concat(IsExpanded ? base.LogicalChildren : Enumerable.Empty<Element>());
    }
}
