// Stand-in for Xamarin.Forms' element tree: elements with parents and children, visual elements, layouts and controls.
// Nothing is drawn: the tree holds the values that a screen would show.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) => Name = name;
        public string Name { get; }
    }

    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    public interface IResourcesProvider
    {
        bool IsResourcesCreated { get; }
        ResourceDictionary Resources { get; set; }
    }

    public abstract class Element : BindableObject, IResourcesProvider
    {
        private Element _parent;
        internal Dictionary<string, object> Names { get; set; }
        internal INameScope Scope { get; set; }

        public string StyleId { get; set; }
        public string AutomationId { get; set; }

        public Element Parent
        {
            get => _parent;
            set
            {
                _parent = value;
                if (value != null)
                {
                    SetInheritedBindingContext(value.BindingContext);
                }
                foreach (var element in DescendantsAndSelf())
                {
                    element.ReapplyBindings();
                }
                OnParentSet();
            }
        }

        public Element RealParent => _parent;

        /// <summary>The children a screen shows below this element.</summary>
        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        /// <summary>
        /// Always true in this stub, because the dictionary is made along with the element; in
        /// Xamarin.Forms it stays false until the Resources getter first creates a dictionary.
        /// </summary>
        public bool IsResourcesCreated => true;

        protected virtual void OnParentSet() { }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in LogicalChildren.ToList())
            {
                child.SetInheritedBindingContext(BindingContext);
            }
            base.OnBindingContextChanged();
        }

        public IEnumerable<Element> DescendantsAndSelf()
            => new[] { this }.Concat((this as View)?.GestureRecognizers ?? Enumerable.Empty<Element>())
                .Concat(LogicalChildren.Where(c => c != null).SelectMany(c => c.DescendantsAndSelf()));

        public object FindByName(string name)
        {
            for (var element = this; element != null; element = element.Parent)
            {
                if (element.Names != null && element.Names.TryGetValue(name, out var found))
                {
                    return found;
                }
            }
            return null;
        }

        public T FindByName<T>(string name) => (T)FindByName(name);
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => ((Style)n)?.Apply((VisualElement)b));
        /// <summary>
        /// Nothing in this stub sets Width or Height, so both stay at -1; in Xamarin.Forms, layout
        /// sets them to the element's laid-out size.
        /// </summary>
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(double), typeof(VisualElement), -1d);

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public Color Background { get; set; }
        public double MinimumHeightRequest { get; set; } = -1;
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public double Width => (double)GetValue(WidthProperty);
        public double Height => (double)GetValue(HeightProperty);
        public bool IsFocused { get; private set; }
        public IList<TriggerBase> Triggers => _triggers ??= new TriggerCollection(this);

        private TriggerCollection _triggers;

        public event EventHandler<FocusEventArgs> Focused;

        /// <summary>Triggers work from when they are added.</summary>
        private sealed class TriggerCollection : Collection<TriggerBase>
        {
            private readonly VisualElement _element;

            public TriggerCollection(VisualElement element) => _element = element;

            protected override void InsertItem(int index, TriggerBase item)
            {
                base.InsertItem(index, item);
                item.Attach(_element);
            }
        }

        public INavigation Navigation => (this as Page)?.NavigationProxy ?? (Parent as VisualElement)?.Navigation;

        /// <summary>
        /// In this stub the element always takes focus, raises Focused and returns true; in
        /// Xamarin.Forms the request goes to the platform, and Focus returns false when nothing
        /// handles it.
        /// </summary>
        public bool Focus()
        {
            IsFocused = true;
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        /// <summary>
        /// Empty body in this stub; in Xamarin.Forms this forces a new layout pass.
        /// </summary>
        public void ForceLayout() { }

        /// <summary>
        /// Only clears the flag in this stub, and no event is raised; in Xamarin.Forms losing focus
        /// raises Unfocused.
        /// </summary>
        public void Unfocus() => IsFocused = false;

        /// <summary>Nothing is laid out here, so nothing is measured again.</summary>
        protected void InvalidateMeasure() { }

        /// <summary>The size the element asks for; nothing is laid out here.</summary>
        protected virtual SizeRequest OnMeasure(double widthConstraint, double heightConstraint) => new SizeRequest(new Size(widthConstraint, 0), new Size(0, 0));
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement;
            IsFocused = isFocused;
        }

        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }

        public View()
        {
            GestureRecognizers = new ElementCollection<TapGestureRecognizer>(this);
        }

        public IList<TapGestureRecognizer> GestureRecognizers { get; }

        protected override void OnBindingContextChanged()
        {
            foreach (var recognizer in GestureRecognizers)
            {
                recognizer.SetInheritedBindingContext(BindingContext);
            }
            base.OnBindingContextChanged();
        }
    }

    public class TapGestureRecognizer : Element
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer));

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get; set; } = 1;
        public event EventHandler Tapped;

        public void SendTapped(View sender)
        {
            Tapped?.Invoke(sender, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true)
            {
                Command.Execute(CommandParameter);
            }
        }
    }

    /// <summary>A list of child elements that sets itself as their parent.</summary>
    public class ElementCollection<T> : ObservableCollection<T> where T : Element
    {
        private readonly Element _owner;

        public ElementCollection(Element owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Only added items get their Parent set here. Removed items keep their old parent, and
        /// Clear gives no NewItems, so its items keep their parent too; in Xamarin.Forms a removed
        /// child's Parent is set back to null.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            foreach (var item in e.NewItems?.OfType<T>() ?? Enumerable.Empty<T>())
            {
                item.Parent = _owner;
            }
            base.OnCollectionChanged(e);
        }
    }

    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        /// <summary>Raised when the layout's children have changed.</summary>
        public event EventHandler LayoutChanged;

        /// <summary>
        /// Nothing is measured or placed in this stub; the call only raises LayoutChanged, which
        /// Layout&lt;T&gt; does on every change to Children. In Xamarin.Forms this positions the
        /// children first.
        /// </summary>
        protected void UpdateChildrenLayout() => LayoutChanged?.Invoke(this, EventArgs.Empty);

        protected void InvalidateLayout() { }
    }

    [ContentProperty(nameof(Children))]
    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout()
        {
            var children = new ElementCollection<T>(this);
            children.CollectionChanged += (s, e) => UpdateChildrenLayout();
            Children = children;
        }

        public IList<T> Children { get; }

        public override IEnumerable<Element> LogicalChildren => Children;
    }

    public enum StackOrientation
    {
        Vertical,
        Horizontal,
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0,
        All = -1,
    }

    /// <summary>Children placed by bounds; here only their order counts.</summary>
    public class AbsoluteLayout : Layout<View>
    {
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);
        /// <summary>
        /// Typed as string in this stub; in Xamarin.Forms the bounds are a Rectangle.
        /// </summary>
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(string), typeof(AbsoluteLayout), null);
    }

    /// <summary>Fills a layout with a view for each item of its items source, made by its item template.</summary>
    public static class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(BindableLayout), null,
            propertyChanged: (b, o, n) => Fill((Layout<View>)b));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(BindableLayout), null,
            propertyChanged: (b, o, n) => Fill((Layout<View>)b));

        /// <summary>
        /// The layout is rebuilt only when one of the two attached properties is set; later changes
        /// to the source collection do not refill it, unlike Xamarin.Forms, which watches the
        /// collection. Without a template no child is added at all, whereas Xamarin.Forms shows
        /// each item as text. Example: a source of 3 items and a template give 3 new children, each
        /// with its item as binding context.
        /// </summary>
        private static void Fill(Layout<View> layout)
        {
            layout.Children.Clear();
            var template = (DataTemplate)layout.GetValue(ItemTemplateProperty);
            foreach (var item in (IEnumerable)layout.GetValue(ItemsSourceProperty) ?? Enumerable.Empty<object>())
            {
                if (template != null)
                {
                    var view = (View)template.CreateContent();
                    view.BindingContext = item;
                    layout.Children.Add(view);
                }
            }
        }
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; } = GridLength.Star;
    }

    public class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);

        public double RowSpacing { get; set; } = 6;
        public double ColumnSpacing { get; set; } = 6;
        public List<RowDefinition> RowDefinitions { get; set; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; set; } = new List<ColumnDefinition>();

        public static int GetRow(BindableObject view) => (int)view.GetValue(RowProperty);
        public static void SetRow(BindableObject view, int value) => view.SetValue(RowProperty, value);
        public static int GetColumn(BindableObject view) => (int)view.GetValue(ColumnProperty);
        public static void SetColumn(BindableObject view, int value) => view.SetValue(ColumnProperty, value);
        public static void SetColumnSpan(BindableObject view, int value) => view.SetValue(ColumnSpanProperty, value);
    }

    public static class GridChildrenExtensions
    {
        /// <summary>Adds a view to a grid's children in a column and row.</summary>
        public static void Add(this IList<View> children, View view, int left, int top)
        {
            Grid.SetColumn(view, left);
            Grid.SetRow(view, top);
            children.Add(view);
        }
    }

    [ContentProperty(nameof(Content))]
    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) => ((Element)b).AdoptChild((Element)n));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public override IEnumerable<Element> LogicalChildren => Content == null ? Enumerable.Empty<Element>() : new[] { Content };
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);

        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
    }

    public enum ScrollOrientation
    {
        Vertical,
        Horizontal,
        Both,
    }

    [ContentProperty(nameof(Content))]
    public class ScrollView : Layout
    {
        public ScrollOrientation Orientation { get; set; }

        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
            propertyChanged: (b, o, n) => ((Element)b).AdoptChild((Element)n));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public override IEnumerable<Element> LogicalChildren => Content == null ? Enumerable.Empty<Element>() : new[] { Content };
    }

    internal static class ElementExtensions
    {
        public static void AdoptChild(this Element parent, Element child)
        {
            if (child != null)
            {
                child.Parent = parent;
            }
        }
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Label), -1d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Label), FontAttributes.None);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(Label), TextAlignment.Start);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public LineBreakMode LineBreakMode { get; set; }
        public Thickness Padding { get; set; }
        public int MaxLines { get; set; } = -1;

        /// <summary>
        /// In this stub, setting formatted text writes the spans' texts, joined, into Text and
        /// keeps Text current as those spans change; spans added later are not followed.
        /// Xamarin.Forms keeps FormattedText apart from Text.
        /// </summary>
        public static readonly BindableProperty FormattedTextProperty = BindableProperty.Create(nameof(FormattedText), typeof(FormattedString), typeof(Label),
            propertyChanged: (b, o, n) => ((FormattedString)n).Shown((Label)b));

        /// <summary>Text in spans: the label shows them one after the other.</summary>
        public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }

        public override IEnumerable<Element> LogicalChildren => FormattedText == null ? Enumerable.Empty<Element>() : new[] { FormattedText };
    }

    [ContentProperty(nameof(Spans))]
    public class FormattedString : Element
    {
        public IList<Span> Spans { get; } = new List<Span>();

        public override IEnumerable<Element> LogicalChildren => Spans;

        internal void Shown(Label label)
        {
            Parent = label;
            foreach (var span in Spans)
            {
                span.Parent = this;
                span.PropertyChanged += (s, e) => label.Text = string.Concat(Spans.Select(p => p.Text));
            }
            label.Text = string.Concat(Spans.Select(p => p.Text));
        }
    }

    public class Span : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Span));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get; set; }
    }

    public enum LineBreakMode
    {
        NoWrap,
        WordWrap,
        CharacterWrap,
        HeadTruncation,
        TailTruncation,
        MiddleTruncation,
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Button), Color.Default);
        public static readonly BindableProperty FontProperty = BindableProperty.Create(nameof(Font), typeof(Font), typeof(Button), default(Font));
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Button), -1d);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button),
            propertyChanged: (b, o, n) => ((Button)b).OnCommandChanged((ICommand)o, (ICommand)n));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Button));
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(Button));
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Button), default(Thickness));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FontAttributes FontAttributes { get; set; }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Font Font { get => (Font)GetValue(FontProperty); set => SetValue(FontProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        public event EventHandler Clicked;

        /// <summary>As in Xamarin.Forms, a button is enabled while its command can execute.</summary>
        private void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
        {
            if (oldCommand != null)
            {
                oldCommand.CanExecuteChanged -= OnCanExecuteChanged;
            }
            if (newCommand != null)
            {
                newCommand.CanExecuteChanged += OnCanExecuteChanged;
            }
            OnCanExecuteChanged(this, EventArgs.Empty);
        }

        private void OnCanExecuteChanged(object sender, EventArgs e) => IsEnabled = Command?.CanExecute(CommandParameter) ?? true;

        /// <summary>A tap: raises Clicked and runs the command, as a touch would.</summary>
        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true)
            {
                Command.Execute(CommandParameter);
            }
        }
    }

    public class Entry : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Entry), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Entry)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(Entry));
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(Entry), false);
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(Entry), Keyboard.Default);
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(Entry), int.MaxValue);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler Completed;

        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue)
        {
            OldTextValue = oldTextValue;
            NewTextValue = newTextValue;
        }

        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image));

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get; set; }
        public bool IsOpaque { get; set; }
    }

    public enum Aspect
    {
        AspectFit,
        AspectFill,
        Fill,
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator), false);

        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false, BindingMode.TwoWay);

        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
    }

    public class Picker : View
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Picker));
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker));
        /// <summary>
        /// Setting SelectedItem here leaves SelectedIndex unchanged and raises
        /// SelectedIndexChanged; in Xamarin.Forms the two stay in step and the event follows the
        /// index.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Picker)b).SelectedIndexChanged?.Invoke(b, EventArgs.Empty));
        /// <summary>
        /// An index outside the shown items, such as -1 or Count, gives a null SelectedItem.
        /// ItemDisplayBinding is not applied anywhere in this stub.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Picker)b).SelectedItem = (int)n >= 0 && (int)n < ((Picker)b).ShownItems.Count ? ((Picker)b).ShownItems[(int)n] : null);

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public IList<string> Items { get; } = new List<string>();
        public BindingBase ItemDisplayBinding { get; set; }

        public event EventHandler SelectedIndexChanged;

        /// <summary>The items as the picker lists them.</summary>
        public IList ShownItems => ItemsSource ?? (IList)Items;
    }

    public struct SizeRequest
    {
        public SizeRequest(Size request, Size minimum)
        {
            Request = request;
            Minimum = minimum;
        }

        public Size Request { get; set; }
        public Size Minimum { get; set; }
    }

    /// <summary>A search field: typed like an entry.</summary>
    public class SearchBar : Entry
    {
    }

    public class BoxView : View
    {
    }

    public enum EditorAutoSizeOption
    {
        Disabled,
        TextChanges,
    }

    public class Editor : Entry
    {
        public EditorAutoSizeOption AutoSize { get; set; }
    }

    public enum FlowDirection
    {
        MatchParent,
        LeftToRight,
        RightToLeft,
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex)
        {
            SelectedItem = selectedItem;
            SelectedItemIndex = selectedItemIndex;
        }

        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item)
        {
            Group = group;
            Item = item;
        }

        public object Group { get; }
        public object Item { get; }
    }

    public abstract class WebViewSource : BindableObject
    {
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public string Html { get; set; }
    }

    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView));

        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    /// <summary>Shell's attached properties that pages set.</summary>
    public static class Shell
    {
        public static readonly BindableProperty NavBarIsVisibleProperty = BindableProperty.CreateAttached("NavBarIsVisible", typeof(bool), typeof(Shell), true);
        public static readonly BindableProperty TabBarIsVisibleProperty = BindableProperty.CreateAttached("TabBarIsVisible", typeof(bool), typeof(Shell), true);
    }

    public class ImageButton : Button
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ImageButton));

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    public class DatePicker : View
    {
        /// <summary>
        /// Dates are not held between MinimumDate and MaximumDate in this stub; Xamarin.Forms
        /// coerces the date into that range.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(DatePicker), DateTime.Today, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime)o, (DateTime)n)));
        public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create(nameof(MinimumDate), typeof(DateTime), typeof(DatePicker), new DateTime(1900, 1, 1));
        public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create(nameof(MaximumDate), typeof(DateTime), typeof(DatePicker), new DateTime(2100, 12, 31));
        public static readonly BindableProperty FormatProperty = BindableProperty.Create(nameof(Format), typeof(string), typeof(DatePicker), "d");

        public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
        public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }

        public event EventHandler<DateChangedEventArgs> DateSelected;

        /// <summary>The date as the picker shows it.</summary>
        public virtual string DisplayText => Date.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>The user picks a date.</summary>
        public virtual void Pick(DateTime date) => Date = date;
    }

    public class DateChangedEventArgs : EventArgs
    {
        public DateChangedEventArgs(DateTime oldDate, DateTime newDate)
        {
            OldDate = oldDate;
            NewDate = newDate;
        }

        public DateTime OldDate { get; }
        public DateTime NewDate { get; }
    }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);

        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Height { get; set; } = -1;

        public event EventHandler Tapped;

        /// <summary>Whether a tap on the cell does something.</summary>
        public virtual bool IsTappable => Tapped != null;

        public virtual void SendTapped() => Tapped?.Invoke(this, EventArgs.Empty);
    }

    public class SwitchCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SwitchCell));
        public static readonly BindableProperty OnProperty = BindableProperty.Create(nameof(On), typeof(bool), typeof(SwitchCell), false, BindingMode.TwoWay);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public bool On { get => (bool)GetValue(OnProperty); set => SetValue(OnProperty, value); }

        public override bool IsTappable => true;

        /// <summary>A tap turns the switch.</summary>
        public override void SendTapped()
        {
            On = !On;
            base.SendTapped();
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell));
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TextCell), Color.Default);
        public static readonly BindableProperty DetailColorProperty = BindableProperty.Create(nameof(DetailColor), typeof(Color), typeof(TextCell), Color.Default);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TextCell));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TextCell));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color DetailColor { get => (Color)GetValue(DetailColorProperty); set => SetValue(DetailColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public override bool IsTappable => base.IsTappable || Command != null;

        public override void SendTapped()
        {
            base.SendTapped();
            if (Command?.CanExecute(CommandParameter) == true)
            {
                Command.Execute(CommandParameter);
            }
        }
    }

    /// <summary>A section of a table: a title and cells (or, for the root, sections).</summary>
    public abstract class TableSectionBase : Element
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(TableSectionBase));

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TableSectionBase), Color.Default);

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    }

    [ContentProperty(nameof(Items))]
    public abstract class TableSectionBase<T> : TableSectionBase, IEnumerable<T> where T : Element
    {
        protected TableSectionBase()
        {
            Items = new ElementCollection<T>(this);
        }

        public ElementCollection<T> Items { get; }
        public int Count => Items.Count;
        public T this[int index] => Items[index];

        public override IEnumerable<Element> LogicalChildren => Items;

        public void Add(T item) => Items.Add(item);

        public void Insert(int index, T item) => Items.Insert(index, item);

        public void Clear() => Items.Clear();

        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TableSection : TableSectionBase<Cell>
    {
        public TableSection() { }

        public TableSection(string title) => Title = title;
    }

    public class TableRoot : TableSectionBase<TableSection>
    {
    }

    public enum TableIntent
    {
        Menu,
        Settings,
        Form,
        Data,
    }

    [ContentProperty(nameof(Root))]
    public class TableView : View
    {
        private TableRoot _root;

        public TableView()
        {
            Root = new TableRoot();
        }

        public TableRoot Root
        {
            get => _root;
            set
            {
                _root = value;
                this.AdoptChild(value);
            }
        }

        public TableIntent Intent { get; set; }
        public bool HasUnevenRows { get; set; }

        public override IEnumerable<Element> LogicalChildren => new[] { Root };
    }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        private View _view;

        public View View
        {
            get => _view;
            set
            {
                _view = value;
                this.AdoptChild(value);
            }
        }

        public override IEnumerable<Element> LogicalChildren => View == null ? Enumerable.Empty<Element>() : new[] { View };
    }

    /// <summary>A list: a cell from the item template for each item of the source; grouped, a header cell before each group's items.</summary>
    public enum ListViewSelectionMode
    {
        None,
        Single,
    }

    public abstract class Behavior : BindableObject
    {
    }

    /// <summary>A behaviour attached to an element of the type.</summary>
    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        /// <summary>
        /// Nothing in this stub calls these hooks; in Xamarin.Forms they run when a behaviour is
        /// added to or removed from an element's Behaviors.
        /// </summary>
        protected virtual void OnAttachedTo(T bindable) { }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) => Value = value;

        public bool Value { get; }
    }

    /// <summary>One of a group of choices: checking it unchecks the others of its group beside it.</summary>
    public class RadioButton : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(RadioButton), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) =>
            {
                var radio = (RadioButton)b;
                if ((bool)n)
                {
                    foreach (var other in radio.Parent?.LogicalChildren.OfType<RadioButton>().Where(r => r != radio && r.GroupName == radio.GroupName) ?? Enumerable.Empty<RadioButton>())
                    {
                        other.IsChecked = false;
                    }
                }
                radio.CheckedChanged?.Invoke(radio, new CheckedChangedEventArgs((bool)n));
            });

        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public object Content { get; set; }
        public string GroupName { get; set; }
        public double FontSize { get; set; }

        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }

    public enum SelectionMode
    {
        None,
        Single,
        Multiple,
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection)
        {
            PreviousSelection = previousSelection;
            CurrentSelection = currentSelection;
        }

        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    /// <summary>A list whose items can be chosen, several at once; each chosen item is announced.</summary>
    public class CollectionView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CollectionView));
        /// <summary>
        /// SelectionChanged is raised here only when the whole list is replaced. Adding to or
        /// removing from the list raises nothing, unlike Xamarin.Forms, which reports changes to
        /// the selection list itself.
        /// </summary>
        public static readonly BindableProperty SelectedItemsProperty = BindableProperty.Create(nameof(SelectedItems), typeof(IList<object>), typeof(CollectionView), null, BindingMode.OneWay,
            propertyChanged: (b, o, n) => ((CollectionView)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs(((IEnumerable<object>)o)?.ToList(), ((IEnumerable<object>)n)?.ToList())),
            defaultValueCreator: b => new List<object>());

        public SelectionMode SelectionMode { get; set; }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public IList<object> SelectedItems { get => (IList<object>)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    }

    public enum SeparatorVisibility
    {
        Default,
        None,
    }

    public enum ScrollBarVisibility
    {
        Default,
        Always,
        Never,
    }

    /// <summary>A list of cells made from its items by its template (or the template its selector picks; without one, a text cell shows
    /// the item); grouped, each group under its header.
    /// Where the list reacts to a choice, a tap on an item's cell selects the item.</summary>
    public class ListView : View
    {
        public bool IsGroupingEnabled { get; set; }
        /// <summary>
        /// A plain property in this stub: setting it raises no ItemSelected, and only a tap on a
        /// cell changes it. In Xamarin.Forms, a change to SelectedItem raises ItemSelected.
        /// </summary>
        public object SelectedItem { get; set; }
        public FlowDirection FlowDirection { get; set; }
        public ListViewSelectionMode SelectionMode { get; set; } = ListViewSelectionMode.Single;
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public DataTemplate GroupHeaderTemplate { get; set; }
        public SeparatorVisibility SeparatorVisibility { get; set; }
        public Color SeparatorColor { get; set; }
        public int RowHeight { get; set; } = -1;

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        /// <summary>
        /// Both refresh calls have empty bodies in this stub; in Xamarin.Forms they turn
        /// IsRefreshing on and off.
        /// </summary>
        public void BeginRefresh() { }

        public void EndRefresh() { }

        public BindingBase GroupDisplayBinding { get; set; }

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView),
            propertyChanged: (b, o, n) =>
            {
                var list = (ListView)b;
                if (o is INotifyCollectionChanged oldItems)
                {
                    oldItems.CollectionChanged -= list.OnItemsChanged;
                }
                if (n is INotifyCollectionChanged newItems)
                {
                    newItems.CollectionChanged += list.OnItemsChanged;
                }
                list.CreateCells();
            });
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListView),
            propertyChanged: (b, o, n) => ((ListView)b).CreateCells());

        private List<Element> _cells = new List<Element>();

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => CreateCells();
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public bool HasUnevenRows { get; set; }

        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView),
            propertyChanged: (b, o, n) => ((Element)b).AdoptChild(n as Element));
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView),
            propertyChanged: (b, o, n) => ((Element)b).AdoptChild(n as Element));

        /// <summary>A view above the items.</summary>
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        /// <summary>A view below the items.</summary>
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }

        public override IEnumerable<Element> LogicalChildren => new[] { Header as Element }.Concat(_cells).Concat(new[] { Footer as Element }).Where(e => e != null);

        /// <summary>
        /// All cells are built at once and rebuilt from scratch on every change to the source,
        /// template or observed collection. Old cells are dropped, and their tap handlers with
        /// them.
        /// </summary>
        private void CreateCells()
        {
            Element Cell(object item, Element cell)
            {
                cell.BindingContext = item;
                cell.Parent = this;
                return cell;
            }

            Element ItemCell(object group, object item, int index)
            {
                var cell = Cell(item, ItemTemplate == null ? new TextCell { Text = item?.ToString() }
                    : (Element)((ItemTemplate as DataTemplateSelector)?.SelectTemplate(item, this) ?? ItemTemplate).CreateContent());
                // A cell only gets the tap handler if ItemSelected or ItemTapped already had a
                // subscriber when the cells were built. SelectionMode is not checked, so a tap
                // selects even under None. ItemSelected fires on every tap, even for the same
                // item. The index counts within the item's group: the second item of any group has
                // index 1.
                if (cell is Cell tappable && (ItemSelected != null || ItemTapped != null))
                {
                    tappable.Tapped += (s, e) =>
                    {
                        SelectedItem = item;
                        ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, index));
                        ItemTapped?.Invoke(this, new ItemTappedEventArgs(group, item));
                    };
                }
                return cell;
            }

            if (ItemsSource == null)
            {
                _cells = new List<Element>();
            }
            else if (IsGroupingEnabled)
            {
                _cells = ItemsSource.Cast<IEnumerable>().SelectMany(group =>
                {
                    var header = (Element)GroupHeaderTemplate?.CreateContent();
                    if (header == null)
                    {
                        header = new TextCell();
                        header.SetBinding(TextCell.TextProperty, GroupDisplayBinding);
                    }
                    return new[] { Cell(group, header) }.Concat(group.Cast<object>().Select((item, i) => ItemCell(group, item, i)));
                }).ToList();
            }
            else
            {
                _cells = ItemsSource.Cast<object>().Select((item, i) => ItemCell(null, item, i)).ToList();
            }
        }
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>The names of a page built in code, found by <see cref="Element.FindByName(string)"/>.</summary>
    public class NameScope : INameScope
    {
        private readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        public static INameScope GetNameScope(BindableObject bindable) => ((Element)bindable).Scope;

        public static void SetNameScope(BindableObject bindable, INameScope scope)
        {
            ((Element)bindable).Scope = scope;
            ((Element)bindable).Names = ((NameScope)scope)._names;
        }

        public object FindByName(string name) => _names.TryGetValue(name, out var found) ? found : null;

        public void RegisterName(string name, object scopedElement) => _names[name] = scopedElement;
    }
}
