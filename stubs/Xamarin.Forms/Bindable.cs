// Stand-in for Xamarin.Forms' bindable objects and bindings: property values, change notification,
// BindingContext inheritance and bindings to view models (paths, converters, modes, relative sources).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource,
        OneTime,
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public static readonly object UnsetValue = new object();

        private BindableProperty() { }

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        public bool IsAttached { get; private set; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; private set; }
        internal CreateDefaultValueDelegate DefaultValueCreator { get; private set; }

        /// <summary>
        /// Only the name, types, default value, default binding mode, property-changed callback and
        /// default value creator are kept, and validateValue, propertyChanging and coerceValue are
        /// ignored, whereas Xamarin.Forms calls them when a value is set.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangedDelegate propertyChanging = null,
            Func<BindableObject, object, object> coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty
            {
                PropertyName = propertyName,
                ReturnType = returnType,
                DeclaringType = declaringType,
                DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null),
                DefaultBindingMode = defaultBindingMode,
                PropertyChanged = propertyChanged,
                DefaultValueCreator = defaultValueCreator,
            };

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangedDelegate propertyChanging = null,
            Func<BindableObject, object, object> coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            var property = Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);
            property.IsAttached = true;
            return property;
        }

        /// <summary>The bindable properties a type declares or inherits, by name.</summary>
        public static BindableProperty Find(Type type, string name)
            => type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;

        public override string ToString() => PropertyName;
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), propertyChanged: (b, o, n) => b.OnBindingContextChangedInternal());

        private readonly Dictionary<BindableProperty, object> _values = new Dictionary<BindableProperty, object>();
        private readonly Dictionary<BindableProperty, BindingExpression> _bindings = new Dictionary<BindableProperty, BindingExpression>();
        private bool _ownBindingContext;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set
            {
                _ownBindingContext = true;
                SetValue(BindingContextProperty, value);
            }
        }

        public object GetValue(BindableProperty property)
        {
            if (_values.TryGetValue(property, out var value))
            {
                return value;
            }
            if (property.DefaultValueCreator != null)
            {
                return _values[property] = property.DefaultValueCreator(this);
            }
            return property.DefaultValue;
        }

        public bool IsSet(BindableProperty property) => _values.ContainsKey(property);

        public void SetValue(BindableProperty property, object value) => SetValue(property, value, fromBinding: false);

        internal void SetValue(BindableProperty property, object value, bool fromBinding)
        {
            value = Convert(value, property.ReturnType);
            var old = GetValue(property);
            _values[property] = value;
            if (Equals(old, value))
            {
                return;
            }
            // The changing event fires after the new value is already stored, so a listener that
            // reads the property sees the new value, whereas Xamarin.Forms raises it before
            // storing.
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(property.PropertyName));
            property.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
            if (!fromBinding && _bindings.TryGetValue(property, out var binding))
            {
                binding.UpdateSource();
            }
        }

        public void ClearValue(BindableProperty property)
        {
            if (_values.ContainsKey(property))
            {
                var old = _values[property];
                _values.Remove(property);
                property.PropertyChanged?.Invoke(this, old, property.DefaultValue);
                OnPropertyChanged(property.PropertyName);
            }
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            RemoveBinding(targetProperty);
            // Only a Binding is accepted and any other BindingBase fails this cast, whereas
            // Xamarin.Forms also takes multi and template bindings.
            var expression = new BindingExpression(this, targetProperty, (Binding)binding);
            _bindings[targetProperty] = expression;
            expression.Apply();
        }

        public void SetBinding(BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
            => SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));

        public void RemoveBinding(BindableProperty property)
        {
            if (_bindings.TryGetValue(property, out var binding))
            {
                binding.Unapply();
                _bindings.Remove(property);
            }
        }

        /// <summary>Inherited BindingContext from the parent, unless this object has its own.</summary>
        internal void SetInheritedBindingContext(object context)
        {
            if (!_ownBindingContext)
            {
                SetValue(BindingContextProperty, context);
            }
        }

        internal void ReapplyBindings()
        {
            foreach (var binding in _bindings.Values.ToList())
            {
                binding.Apply();
            }
        }

        private void OnBindingContextChangedInternal()
        {
            ReapplyBindings();
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>Converts a value to the property type as Xamarin.Forms' type converters do.</summary>
        internal static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (value is string text)
            {
                return Xaml.ValueConverter.FromString(text, underlying);
            }
            if (underlying == typeof(string))
            {
                return value.ToString();
            }
            if (underlying.IsEnum)
            {
                return Enum.ToObject(underlying, value);
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying))
            {
                return System.Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
            }
            var implicitOperator = underlying.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == underlying && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            return implicitOperator != null ? implicitOperator.Invoke(null, new[] { value }) : value;
        }
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
    }

    public enum RelativeBindingSourceMode
    {
        TemplatedParent,
        Self,
        FindAncestor,
        FindAncestorBindingContext,
    }

    public sealed class RelativeBindingSource
    {
        public RelativeBindingSource(RelativeBindingSourceMode mode, Type ancestorType = null, int ancestorLevel = 1)
        {
            Mode = mode;
            AncestorType = ancestorType;
            AncestorLevel = ancestorLevel;
        }

        public RelativeBindingSourceMode Mode { get; }
        public Type AncestorType { get; }
        public int AncestorLevel { get; }

        public static RelativeBindingSource Self { get; } = new RelativeBindingSource(RelativeBindingSourceMode.Self);
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; } = SelfPath;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    /// <summary>One binding at work: follows the path on its source and writes the value to the target.</summary>
    internal sealed class BindingExpression
    {
        private readonly BindableObject _target;
        private readonly BindableProperty _property;
        private readonly Binding _binding;
        private readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> _subscriptions = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        private bool _updating;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            _target = target;
            _property = property;
            _binding = binding;
        }

        private BindingMode Mode => _binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : _binding.Mode;

        private string[] Parts => (_binding.Path ?? Binding.SelfPath).Split('.').Where(p => p.Length > 0).ToArray();

        public void Apply()
        {
            Unapply();
            var source = Source();
            if (Mode == BindingMode.OneWayToSource)
            {
                UpdateSource();
                return;
            }

            var current = source;
            var parts = Parts;
            for (var i = 0; i < parts.Length && current != null; i++)
            {
                if (current is INotifyPropertyChanged notifying && Mode != BindingMode.OneTime)
                {
                    var name = parts[i];
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                        {
                            Apply();
                        }
                    };
                    notifying.PropertyChanged += handler;
                    _subscriptions.Add((notifying, handler));
                }
                current = Read(current, parts[i]);
            }

            var value = source == null ? _binding.FallbackValue : current ?? _binding.TargetNullValue;
            if (_binding.Converter != null && source != null)
            {
                value = _binding.Converter.Convert(value, _property.ReturnType, _binding.ConverterParameter, CultureInfo.CurrentCulture);
            }
            if (_binding.StringFormat != null && value != null)
            {
                value = string.Format(CultureInfo.CurrentCulture, _binding.StringFormat, value);
            }
            if (value == BindableProperty.UnsetValue)
            {
                return;
            }
            _updating = true;
            try
            {
                _target.SetValue(_property, value ?? (source == null || _property.ReturnType.IsValueType ? _property.DefaultValue : null), fromBinding: true);
            }
            finally
            {
                _updating = false;
            }
        }

        public void Unapply()
        {
            foreach (var (source, handler) in _subscriptions)
            {
                source.PropertyChanged -= handler;
            }
            _subscriptions.Clear();
        }

        public void UpdateSource()
        {
            if (_updating || (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource))
            {
                return;
            }
            var owner = Source();
            var parts = Parts;
            if (owner == null || parts.Length == 0)
            {
                return;
            }
            foreach (var part in parts.Take(parts.Length - 1))
            {
                owner = Read(owner, part);
                if (owner == null)
                {
                    return;
                }
            }
            var property = owner.GetType().GetProperty(parts.Last());
            if (property?.CanWrite != true)
            {
                return;
            }
            var value = _target.GetValue(_property);
            if (_binding.Converter != null)
            {
                value = _binding.Converter.ConvertBack(value, property.PropertyType, _binding.ConverterParameter, CultureInfo.CurrentCulture);
            }
            try
            {
                property.SetValue(owner, BindableObject.Convert(value, property.PropertyType));
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                // an entry that holds no valid value yet leaves the source unchanged
            }
        }

        private object Source()
        {
            if (_binding.Source is RelativeBindingSource relative)
            {
                if (relative.Mode == RelativeBindingSourceMode.Self)
                {
                    return _target;
                }
                // AncestorLevel is not counted and the nearest matching ancestor is returned,
                // whereas Xamarin.Forms skips matches until the given level.
                for (var element = (_target as Element)?.Parent; element != null; element = element.Parent)
                {
                    if (relative.Mode == RelativeBindingSourceMode.FindAncestorBindingContext)
                    {
                        if (relative.AncestorType.IsInstanceOfType(element.BindingContext))
                        {
                            return element.BindingContext;
                        }
                    }
                    else if (relative.AncestorType.IsInstanceOfType(element))
                    {
                        return element;
                    }
                }
                return null;
            }
            return _binding.Source ?? _target.BindingContext;
        }

        private static object Read(object source, string part)
        {
            var index = part.IndexOf('[');
            if (index >= 0)
            {
                var collection = index == 0 ? source : Read(source, part.Substring(0, index));
                var key = part.Substring(index + 1, part.Length - index - 2);
                return collection is System.Collections.IList list ? list[int.Parse(key)]
                    : collection?.GetType().GetProperty("Item")?.GetValue(collection, new object[] { key });
            }
            if (source is BindableObject bindable && BindableProperty.Find(source.GetType(), part) is BindableProperty bindableProperty)
            {
                return bindable.GetValue(bindableProperty);
            }
            return source.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance)?.GetValue(source);
        }
    }

    public static class BindableObjectExtensions
    {
        /// <summary>The value for the app theme: the device shows the light theme.</summary>
        public static void SetOnAppTheme<T>(this BindableObject self, BindableProperty targetProperty, T light, T dark) => self.SetValue(targetProperty, light);

        public static void SetAppThemeColor(this BindableObject self, BindableProperty targetProperty, Color light, Color dark) => self.SetValue(targetProperty, light);

        /// <summary>The application's resource of the key, if it has one.</summary>
        public static void SetDynamicResource(this BindableObject self, BindableProperty property, string key)
        {
            // The value is copied once, and a missing key leaves the property untouched, whereas
            // Xamarin.Forms keeps the property linked to the resource and updates it when the
            // resource is added or changed.
            if (Application.Current?.Resources.TryGetValue(key, out var value) == true)
            {
                self.SetValue(property, value);
            }
        }
    }
}
