// Stand-in for Xamarin.Forms' styles, triggers, resources, data templates and platform/idiom values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    /// <summary>
    /// Styles, triggers, resource dictionaries, templates and per-device values, with the device
    /// fixed: AppThemeBinding always takes Light, OnPlatform takes Android and OnIdiom takes Phone,
    /// each falling back to Default. None of them reacts to later theme or device changes, as the
    /// Xamarin.Forms ones do.
    /// </summary>
    [ContentProperty(nameof(Value))]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style(Type targetType) => TargetType = targetType;

        public Type TargetType { get; }
        public Style BasedOn { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();

        internal void Apply(VisualElement element)
        {
            BasedOn?.Apply(element);
            // Setters write plain values, so whichever of a style and a local value is set last
            // wins; in Xamarin.Forms a locally set value always outranks a style setter.
            foreach (var setter in Setters)
            {
                if (setter.Value is BindingBase binding)
                {
                    element.SetBinding(setter.Property, binding);
                }
                else
                {
                    element.SetValue(setter.Property, setter.Value);
                }
            }
            foreach (var trigger in Triggers)
            {
                trigger.Attach(element);
            }
        }
    }

    [ContentProperty(nameof(Setters))]
    public abstract class TriggerBase
    {
        protected TriggerBase(Type targetType) => TargetType = targetType;

        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal abstract void Attach(BindableObject element);

        /// <summary>Applies the setters while the condition holds and restores the earlier values after.</summary>
        protected void Update(BindableObject element, bool active, Dictionary<BindableProperty, object> saved)
        {
            if (active && saved.Count == 0)
            {
                foreach (var setter in Setters)
                {
                    saved[setter.Property] = element.GetValue(setter.Property);
                    if (setter.Value is BindingBase binding)
                    {
                        element.SetBinding(setter.Property, binding);
                    }
                    else
                    {
                        element.SetValue(setter.Property, setter.Value);
                    }
                }
            }
            else if (!active && saved.Count > 0)
            {
                foreach (var pair in saved)
                {
                    element.RemoveBinding(pair.Key);
                    element.SetValue(pair.Key, pair.Value);
                }
                saved.Clear();
            }
        }

        protected static bool Matches(object current, object expected)
            => Equals(current, expected) || string.Equals(current?.ToString(), expected?.ToString(), StringComparison.OrdinalIgnoreCase);
    }

    public sealed class DataTrigger : TriggerBase
    {
        public DataTrigger(Type targetType) : base(targetType) { }

        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        internal override void Attach(BindableObject element)
        {
            var saved = new Dictionary<BindableProperty, object>();
            var watched = BindableProperty.Create("DataTriggerValue", typeof(object), typeof(DataTrigger), null,
                propertyChanged: (b, o, n) => Update(b, Matches(n, Value), saved));
            element.SetBinding(watched, Binding);
        }
    }

    public sealed class Trigger : TriggerBase
    {
        public Trigger(Type targetType) : base(targetType) { }

        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal override void Attach(BindableObject element)
        {
            var saved = new Dictionary<BindableProperty, object>();
            element.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == Property.PropertyName)
                {
                    Update(element, Matches(element.GetValue(Property), Value), saved);
                }
            };
            Update(element, Matches(element.GetValue(Property), Value), saved);
        }
    }

    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

        public object this[string key]
        {
            get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException($"Ressource {key} nicht gefunden.");
            set => _values[key] = value;
        }

        /// <summary>
        /// A duplicate key overwrites the old value here, where Xamarin.Forms' Add throws
        /// ArgumentException.
        /// </summary>
        public void Add(string key, object value) => _values[key] = value;

        /// <summary>A dictionary whose keys this one looks up too.</summary>
        public void Add(ResourceDictionary merged) => MergedDictionaries.Add(merged);

        /// <summary>An implicit style, stored under its target type.</summary>
        public void Add(Style style) => _values[style.TargetType.FullName] = style;

        public bool ContainsKey(string key) => TryGetValue(key, out _);

        public bool TryGetValue(string key, out object value)
        {
            if (_values.TryGetValue(key, out value))
            {
                return true;
            }
            foreach (var merged in MergedDictionaries)
            {
                if (merged.TryGetValue(key, out value))
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DataTemplate
    {
        private readonly Func<object> _loadTemplate;
        private readonly Dictionary<BindableProperty, object> _values = new Dictionary<BindableProperty, object>();

        public DataTemplate() { }

        public DataTemplate(Func<object> loadTemplate) => _loadTemplate = loadTemplate;

        public DataTemplate(Type type) => _loadTemplate = () => Activator.CreateInstance(type);

        /// <summary>A value that each content created from the template gets.</summary>
        public void SetValue(BindableProperty property, object value) => _values[property] = value;

        public virtual object CreateContent()
        {
            var content = _loadTemplate();
            foreach (var pair in _values.Where(p => content is BindableObject))
            {
                if (pair.Key == BindableObject.BindingContextProperty)
                {
                    ((BindableObject)content).BindingContext = pair.Value;
                }
                else
                {
                    ((BindableObject)content).SetValue(pair.Key, pair.Value);
                }
            }
            return content;
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        /// <summary>
        /// The result is not checked here; Xamarin.Forms throws NotSupportedException when
        /// OnSelectTemplate returns another DataTemplateSelector.
        /// </summary>
        public DataTemplate SelectTemplate(object item, BindableObject container) => OnSelectTemplate(item, container);

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    /// <summary>A value chosen when the XAML is loaded (platform Android, idiom phone, light theme).</summary>
    internal interface IChosenValue
    {
        bool HasValue { get; }
        object Value { get; }
    }

    /// <summary>A value by app theme; the device shows the light theme.</summary>
    public sealed class AppThemeBinding : IChosenValue
    {
        public object Light { get; set; }
        public object Dark { get; set; }
        public object Default { get; set; }

        bool IChosenValue.HasValue => Light != null || Default != null;
        object IChosenValue.Value => Light ?? Default;
    }

    [ContentProperty(nameof(Value))]
    public sealed class On
    {
        public IList<string> Platform { get; set; } = new List<string>();
        public object Value { get; set; }
    }

    [ContentProperty(nameof(Platforms))]
    public sealed class OnPlatform<T> : IChosenValue
    {
        public IList<On> Platforms { get; } = new List<On>();
        public T Default { get; set; }

        private On Android => Platforms.FirstOrDefault(o => o.Platform.Contains(Device.Android));

        bool IChosenValue.HasValue => Android != null;
        object IChosenValue.Value => Android == null ? Default : BindableObject.Convert(Android.Value, typeof(T));

        public static implicit operator T(OnPlatform<T> onPlatform) => (T)((IChosenValue)onPlatform).Value;
    }

    public sealed class OnIdiom<T> : IChosenValue
    {
        private bool _hasPhone;
        private T _phone;

        public T Phone
        {
            get => _phone;
            set
            {
                _phone = value;
                _hasPhone = true;
            }
        }

        public T Tablet { get; set; }
        public T Desktop { get; set; }
        public T TV { get; set; }
        public T Watch { get; set; }
        public T Default { get; set; }

        bool IChosenValue.HasValue => _hasPhone;
        object IChosenValue.Value => _hasPhone ? Phone : Default;

        public static implicit operator T(OnIdiom<T> onIdiom) => (T)((IChosenValue)onIdiom).Value;
    }
}
