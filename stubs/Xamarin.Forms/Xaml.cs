// Stand-in for Xamarin.Forms' XAML: loads a page's embedded .xaml at run time onto its code-behind instance
// (elements, attributes, property elements, content properties, x:Name, markup extensions, templates, styles).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    /// <summary>
    /// Reads a page's embedded XAML with System.Xml.Linq and reflection each time the page is
    /// loaded, instead of using compiled XAML. Find supplies the document, and Load walks it
    /// through Fill, Create and Set. _parents holds the objects still being filled, for resource
    /// lookup and for setter target types. The x:Name entries end up in the root Element's Names,
    /// and each DataTemplate builds its content and names anew. The loader does not look at
    /// XamlCompilation.
    /// </summary>
    public enum XamlCompilationOptions
    {
        Skip = 1,
        Compile = 2,
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) => XamlCompilationOptions = xamlCompilationOptions;
        public XamlCompilationOptions XamlCompilationOptions { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath = "") => FilePath = filePath;
        public string FilePath { get; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    public static class Extensions
    {
        /// <summary>Loads the embedded XAML whose x:Class is <paramref name="callingType"/> onto <paramref name="view"/>.</summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            new XamlLoader(callingType.Assembly).Load(view, XamlLoader.Find(callingType));
            return view;
        }
    }

    /// <summary>Converts attribute text to a property's type.</summary>
    public static class ValueConverter
    {
        /// <summary>
        /// Xamarin.Forms chooses the converter from TypeConverter attributes on the property or its
        /// type. Here the target type alone picks a branch from a fixed list, and only types
        /// outside that list reach IConvertible or TypeDescriptor.
        /// </summary>
        public static object FromString(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return text.Split(',', '|').Select(t => Enum.Parse(type, t.Trim(), true)).Aggregate(0L, (a, v) => a | Convert.ToInt64(v)) is var flags
                    ? Enum.ToObject(type, flags) : null;
            }
            if (type == typeof(Color))
            {
                if (text.StartsWith("rgb"))
                {
                    var rgba = text.Substring(text.IndexOf('(') + 1).TrimEnd(')').Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                    return new Color(rgba[0] / 255, rgba[1] / 255, rgba[2] / 255, rgba.Length > 3 ? rgba[3] : 1);
                }
                var named = System.Drawing.Color.FromName(text);
                return text.StartsWith("#") ? Color.FromHex(text) : typeof(Color).GetProperty(text)?.GetValue(null)
                    ?? (named.IsKnownColor ? Color.FromRgb(named.R, named.G, named.B) : throw new FormatException($"Farbe {text} unbekannt."));
            }
            if (type == typeof(Thickness))
            {
                var parts = text.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                return parts.Length == 1 ? new Thickness(parts[0]) : parts.Length == 2 ? new Thickness(parts[0], parts[1]) : new Thickness(parts[0], parts[1], parts[2], parts[3]);
            }
            if (type == typeof(GridLength))
            {
                return text == "Auto" ? GridLength.Auto : text.EndsWith("*")
                    ? new GridLength(text.Length == 1 ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star)
                    : new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
            }
            if (type == typeof(List<RowDefinition>) || type == typeof(List<ColumnDefinition>))
            {
                var lengths = text.Split(',').Select(p => (GridLength)FromString(p.Trim(), typeof(GridLength)));
                return type == typeof(List<RowDefinition>)
                    ? lengths.Select(l => new RowDefinition { Height = l }).ToList()
                    : (object)lengths.Select(l => new ColumnDefinition { Width = l }).ToList();
            }
            if (type == typeof(LayoutOptions) || type == typeof(Keyboard))
            {
                return type.GetField(text)?.GetValue(null) ?? type.GetProperty(text)?.GetValue(null) ?? throw new FormatException($"{text} ist kein {type.Name}.");
            }
            if (type == typeof(Font))
            {
                var attributes = FontAttributes.None;
                var size = NamedSize.Medium;
                foreach (var part in text.Split(',').Select(p => p.Trim()))
                {
                    if (Enum.TryParse<FontAttributes>(part, out var attribute))
                    {
                        attributes |= attribute;
                    }
                    else if (Enum.TryParse<NamedSize>(part, out var named))
                    {
                        size = named;
                    }
                }
                return Font.SystemFontOfSize(size, attributes);
            }
            if (type.IsAssignableFrom(typeof(List<string>)))
            {
                return text.Split(',').Select(p => p.Trim()).ToList();
            }
            // This always makes a file source, whereas Xamarin.Forms' ImageSourceConverter gives a
            // UriImageSource for an absolute URI.
            if (type == typeof(ImageSource))
            {
                return ImageSource.FromFile(text);
            }
            // Any double property here accepts a NamedSize such as Large, resolved through
            // Device.GetNamedSize for Label; in Xamarin.Forms only properties carrying
            // FontSizeConverter accept it.
            if (type == typeof(double) && Enum.TryParse<NamedSize>(text, out var namedSize))
            {
                return Device.GetNamedSize(namedSize, typeof(Label));
            }
            if (typeof(IConvertible).IsAssignableFrom(type))
            {
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }
    }

    internal sealed class XamlLoader
    {
        private const string FormsNamespace = "http://xamarin.com/schemas/2014/forms";
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";
        private static readonly Dictionary<Type, XDocument> Documents = new Dictionary<Type, XDocument>();
        private static readonly object Skip = new object();

        private readonly Assembly _localAssembly;
        private readonly List<object> _parents = new List<object>();
        private Dictionary<string, object> _names = new Dictionary<string, object>();
        private Dictionary<string, object> _outerNames = new Dictionary<string, object>();
        private object _root;

        public XamlLoader(Assembly localAssembly) => _localAssembly = localAssembly;

        /// <summary>The embedded XAML document with x:Class = the type.</summary>
        public static XDocument Find(Type type)
        {
            lock (Documents)
            {
                if (!Documents.ContainsKey(type))
                {
                    foreach (var name in type.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                    {
                        using var stream = type.Assembly.GetManifestResourceStream(name);
                        var document = XDocument.Load(stream);
                        var className = (string)document.Root.Attribute(XName.Get("Class", XamlNamespace));
                        var classType = className == null ? null : type.Assembly.GetType(className);
                        if (classType != null)
                        {
                            Documents[classType] = document;
                        }
                    }
                }
                return Documents.TryGetValue(type, out var found) ? found : throw new XamlParseException($"Kein XAML für {type.FullName} eingebettet.");
            }
        }

        public void Load(object root, XDocument document)
        {
            _root = root;
            Fill(root, document.Root);
            if (root is Element element)
            {
                element.Names = _names;
            }
        }

        private object Create(XElement element)
        {
            if (element.Name.NamespaceName == XamlNamespace)
            {
                return element.Name.LocalName == "Null" ? null : ValueConverter.FromString(element.Value.Trim(), TypeOf(element, "x:" + element.Name.LocalName));
            }
            var type = TypeOf(element);
            if (type == typeof(DataTemplate))
            {
                return Template(element);
            }
            var targetTypeName = (string)element.Attribute("TargetType");
            var instance = type.GetConstructor(Type.EmptyTypes) == null && targetTypeName != null
                ? Activator.CreateInstance(type, TypeOf(element, targetTypeName))
                : Activator.CreateInstance(type);
            Fill(instance, element);
            return instance;
        }

        /// <summary>A data template: its content is built anew, with its own names, each time the template is used.</summary>
        private DataTemplate Template(XElement element)
        {
            var parents = _parents.ToList();
            var content = element.Elements().Single();
            return new DataTemplate(() =>
            {
                var loader = new XamlLoader(_localAssembly) { _root = _root, _outerNames = _names };
                loader._parents.AddRange(parents);
                var created = loader.Create(content);
                if (created is Element createdElement)
                {
                    createdElement.Names = loader._names;
                }
                return created;
            });
        }

        private void Fill(object instance, XElement element)
        {
            _parents.Add(instance);
            try
            {
                var name = (string)element.Attribute(XName.Get("Name", XamlNamespace));
                if (name != null)
                {
                    _names[name] = instance;
                    if (instance is Element named)
                    {
                        named.StyleId = named.StyleId ?? name;
                    }
                }
                var ignorable = ((string)element.Attribute(XName.Get("Ignorable", "http://schemas.openxmlformats.org/markup-compatibility/2006")) ?? "")
                    .Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(element.GetNamespaceOfPrefix).Where(n => n != null).Select(n => n.NamespaceName).ToList();
                foreach (var attribute in element.Attributes())
                {
                    if (attribute.IsNamespaceDeclaration || attribute.Name.NamespaceName == XamlNamespace || ignorable.Contains(attribute.Name.NamespaceName)
                        || attribute.Name.NamespaceName == "http://schemas.openxmlformats.org/markup-compatibility/2006"
                        || (attribute.Name.LocalName == "TargetType" && (instance is Style || instance is TriggerBase)))
                    {
                        continue;
                    }
                    var (owner, property) = Split(element, attribute.Name);
                    Set(instance, owner, property, attribute.Value, element);
                }

                foreach (var child in element.Elements())
                {
                    if (child.Name.LocalName.Contains('.') && child.Name.LocalName.Split('.')[0] is var ownerName)
                    {
                        var propertyName = child.Name.LocalName.Split('.')[1];
                        var ownerType = TypeOf(child, child.Name.Namespace, ownerName);
                        var values = child.Elements().Select(Create).ToList();
                        var target = GetProperty(instance, propertyName);
                        if (target is IList list && !(target is Array) && (values.Count != 1 || !(values[0] is IList)))
                        {
                            values.ForEach(v => Add(list, v));
                        }
                        else if (target is ResourceDictionary dictionary && !(values.Count == 1 && values[0] is ResourceDictionary))
                        {
                            child.Elements().Zip(values, (e, v) => (e, v)).ToList().ForEach(p => AddResource(dictionary, p.e, p.v));
                        }
                        else
                        {
                            Set(instance, ownerType.IsInstanceOfType(instance) ? null : ownerType, propertyName, values.Single(), element);
                        }
                    }
                    else
                    {
                        AddContent(instance, child);
                    }
                }
                if (!element.HasElements && element.Value.Trim().Length > 0 && ContentProperty(instance.GetType()) is string textProperty)
                {
                    Set(instance, null, textProperty, element.Value.Trim(), element);
                }
            }
            finally
            {
                _parents.RemoveAt(_parents.Count - 1);
            }
        }

        private void AddContent(object instance, XElement child)
        {
            var value = Create(child);
            if (instance is ResourceDictionary dictionary)
            {
                AddResource(dictionary, child, value);
                return;
            }
            var contentProperty = ContentProperty(instance.GetType());
            if (contentProperty == null)
            {
                if (instance is IList ownList)
                {
                    Add(ownList, value);
                    return;
                }
                throw new XamlParseException($"{instance.GetType().Name} nimmt keinen Inhalt {child.Name.LocalName} auf.");
            }
            var current = GetProperty(instance, contentProperty);
            if (current is IList list && !(value is IList))
            {
                Add(list, value);
            }
            else if (current is ResourceDictionary resources)
            {
                AddResource(resources, child, value);
            }
            else
            {
                Set(instance, null, contentProperty, value, child.Parent);
            }
        }

        private static void Add(IList list, object value)
        {
            if (value is IChosenValue chosen)
            {
                if (!chosen.HasValue)
                {
                    return;
                }
                value = chosen.Value;
            }
            list.Add(value);
        }

        private static void AddResource(ResourceDictionary dictionary, XElement element, object value)
        {
            var key = (string)element.Attribute(XName.Get("Key", XamlNamespace));
            if (key == null && value is Style style)
            {
                dictionary.Add(style);
            }
            else
            {
                dictionary.Add(key ?? throw new XamlParseException($"Ressource {element.Name.LocalName} ohne x:Key."), value);
            }
        }

        private static string ContentProperty(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var attribute = t.GetCustomAttribute<ContentPropertyAttribute>(false);
                if (attribute != null)
                {
                    return attribute.Name;
                }
            }
            return null;
        }

        private static object GetProperty(object instance, string name) => instance.GetType().GetProperty(name)?.GetValue(instance);

        /// <summary>Sets a property, an attached property or an event handler from text, a markup extension or an object.</summary>
        private void Set(object instance, Type owner, string name, object value, XElement context)
        {
            if (value is string text)
            {
                value = text.StartsWith("{") && !text.StartsWith("{}") ? Markup(text, context) : text.StartsWith("{}") ? text.Substring(2) : text;
            }
            if (value == Skip)
            {
                return;
            }
            if (value is IChosenValue chosen)
            {
                if (!chosen.HasValue)
                {
                    return;
                }
                value = chosen.Value;
            }

            var bindable = BindableProperty.Find(owner ?? instance.GetType(), name);
            if (instance.GetType().GetProperty(name)?.PropertyType == typeof(BindableProperty) && value is string propertyName)
            {
                var targetType = _parents.Select(p => (p as TriggerBase)?.TargetType ?? (p as Style)?.TargetType).LastOrDefault(t => t != null);
                var dot = propertyName.LastIndexOf('.');
                if (dot > 0)
                {
                    // an attached property: "prefix:Owner.Property"
                    targetType = TypeOf(context, propertyName.Substring(0, dot));
                    propertyName = propertyName.Substring(dot + 1);
                }
                value = BindableProperty.Find(targetType, propertyName) ?? throw new XamlParseException($"{targetType?.Name} hat keine Eigenschaft {propertyName}.");
            }
            if (bindable != null && instance is BindableObject target)
            {
                if (value is BindingBase binding)
                {
                    target.SetBinding(bindable, binding);
                }
                else
                {
                    target.SetValue(bindable, value is string s ? TypeFromText(s, bindable.ReturnType, context) : value);
                }
                return;
            }

            var property = instance.GetType().GetProperty(name);
            if (property != null)
            {
                var converted = value is string s ? TypeFromText(s, property.PropertyType, context) : BindableObject.Convert(value, property.PropertyType);
                if (property.CanWrite)
                {
                    property.SetValue(instance, converted);
                }
                else if (property.GetValue(instance) is IList list)
                {
                    list.Add(converted);
                }
                return;
            }

            var handlerEvent = instance.GetType().GetEvent(name);
            if (handlerEvent != null && value is string handlerName)
            {
                var method = _root.GetType().GetMethod(handlerName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new XamlParseException($"Methode {handlerName} fehlt.");
                handlerEvent.AddEventHandler(instance, Delegate.CreateDelegate(handlerEvent.EventHandlerType, _root, method));
                return;
            }
            throw new XamlParseException($"{instance.GetType().Name} hat keine Eigenschaft {name}.");
        }

        private object TypeFromText(string text, Type type, XElement context)
            => type == typeof(Type) ? TypeOf(context, text) : ValueConverter.FromString(text, type);

        private (Type Owner, string Name) Split(XElement element, XName name)
        {
            var local = name.LocalName;
            var dot = local.IndexOf('.');
            if (dot < 0)
            {
                return (null, local);
            }
            var ns = name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : name.Namespace;
            return (TypeOf(element, ns, local.Substring(0, dot)), local.Substring(dot + 1));
        }

        private Type TypeOf(XElement element)
        {
            var arguments = (string)element.Attribute(XName.Get("TypeArguments", XamlNamespace));
            var type = TypeOf(element, element.Name.Namespace, element.Name.LocalName + (arguments == null ? "" : "`1"));
            return arguments == null ? type : type.MakeGenericType(TypeOf(element, arguments));
        }

        /// <summary>A type named as "prefix:Name" or "Name" (default namespace) in the scope of an element.</summary>
        private Type TypeOf(XElement element, string qualifiedName)
        {
            var colon = qualifiedName.IndexOf(':');
            var ns = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(qualifiedName.Substring(0, colon));
            return TypeOf(element, ns, colon < 0 ? qualifiedName : qualifiedName.Substring(colon + 1));
        }

        private Type TypeOf(XElement element, XNamespace ns, string name)
        {
            if (ns.NamespaceName == XamlNamespace)
            {
                // Only these x: types resolve here; x:Array, x:Single, x:Int64, x:Char and the
                // other XAML 2009 language types that Xamarin.Forms accepts throw
                // XamlParseException.
                return name switch
                {
                    "Double" => typeof(double),
                    "Int32" => typeof(int),
                    "Boolean" => typeof(bool),
                    "String" => typeof(string),
                    "Object" => typeof(object),
                    "TimeSpan" => typeof(TimeSpan),
                    "DateTime" => typeof(DateTime),
                    "Guid" => typeof(Guid),
                    _ => throw new XamlParseException($"x:{name} unbekannt."),
                };
            }
            Assembly assembly;
            string clrNamespace;
            if (ns.NamespaceName == FormsNamespace || ns == XNamespace.None)
            {
                assembly = typeof(Element).Assembly;
                clrNamespace = "Xamarin.Forms";
            }
            else
            {
                var parts = ns.NamespaceName.Split(';').Select(p => p.Split(new[] { ':', '=' }, 2)).ToDictionary(p => p[0].Trim(), p => p.Length > 1 ? p[1].Trim() : "");
                clrNamespace = parts.TryGetValue("clr-namespace", out var n) ? n : parts.TryGetValue("using", out var u) ? u : throw new XamlParseException($"Namensraum {ns} unbekannt.");
                assembly = parts.TryGetValue("assembly", out var a) && a != _localAssembly.GetName().Name ? Assembly.Load(a) : _localAssembly;
            }
            return assembly.GetType(clrNamespace + "." + name)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(x => x.GetType(clrNamespace + "." + name)).FirstOrDefault(t => t != null)
                ?? throw new XamlParseException($"Typ {clrNamespace}.{name} nicht gefunden.");
        }

        /// <summary>Evaluates a markup extension such as {Binding Path, Mode=TwoWay}.</summary>
        private object Markup(string text, XElement context)
        {
            var (name, positional, named) = ParseMarkup(text);
            object Arg(string key, int position = -1)
            {
                if (named.TryGetValue(key, out var v) || (position >= 0 && position < positional.Count && (v = positional[position]) != null))
                {
                    return v.StartsWith("'") ? v.Trim('\'') : v.StartsWith("{") ? Markup(v, context) : v;
                }
                return null;
            }

            switch (name)
            {
                case "Binding":
                    // With no path given, the binding uses Binding.SelfPath, so it binds to the
                    // source object itself rather than to one of its properties.
                    var binding = new Binding((string)Arg("Path", 0) ?? Binding.SelfPath)
                    {
                        Converter = (IValueConverter)Arg("Converter"),
                        ConverterParameter = Arg("ConverterParameter"),
                        StringFormat = (string)Arg("StringFormat"),
                        Source = Arg("Source"),
                        FallbackValue = Arg("FallbackValue"),
                        TargetNullValue = Arg("TargetNullValue"),
                    };
                    if (Arg("Mode") is string mode)
                    {
                        binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), mode);
                    }
                    return binding;
                case "StaticResource":
                // DynamicResource is looked up once while loading, just like StaticResource;
                // Xamarin.Forms keeps the property linked to the key so later changes to the
                // resource reach it.
                case "DynamicResource":
                    return Resource((string)Arg("Key", 0));
                case "x:Static":
                case "Static":
                    var member = (string)Arg("Member", 0);
                    var dot = member.LastIndexOf('.');
                    var type = TypeOf(context, member.Substring(0, dot));
                    var memberName = member.Substring(dot + 1);
                    // A member that does not exist gives null here, where Xamarin.Forms' x:Static
                    // throws XamlParseException.
                    return type.GetProperty(memberName, BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                        ?? type.GetField(memberName, BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                case "x:Reference":
                    var reference = (string)Arg("Name", 0);
                    return _names.TryGetValue(reference, out var found) || _outerNames.TryGetValue(reference, out found) ? found : throw new XamlParseException($"x:Reference {reference} nicht gefunden.");
                case "x:Type":
                    return TypeOf(context, (string)Arg("TypeName", 0));
                case "x:Null":
                    return null;
                // These give fixed answers for the device: the Light value, the Android value or
                // the Phone value, otherwise Default. With neither, Skip makes Set leave the
                // property untouched. Xamarin.Forms' AppThemeBinding instead keeps following theme
                // changes.
                case "AppThemeBinding":
                    return Arg("Light") ?? Arg("Default") ?? Skip;
                case "OnPlatform":
                    return Arg(Device.Android) ?? Arg("Default") ?? Skip;
                case "OnIdiom":
                    return Arg("Phone") ?? Arg("Default") ?? Skip;
                case "RelativeSource":
                    var ancestor = (Type)Arg("AncestorType");
                    var relativeMode = Arg("Mode") is string m ? (RelativeBindingSourceMode)Enum.Parse(typeof(RelativeBindingSourceMode), m)
                        : typeof(Element).IsAssignableFrom(ancestor) ? RelativeBindingSourceMode.FindAncestor : RelativeBindingSourceMode.FindAncestorBindingContext;
                    return new RelativeBindingSource(relativeMode, ancestor);
                default:
                    throw new XamlParseException($"Markup-Erweiterung {name} unbekannt.");
            }
        }

        private object Resource(string key)
        {
            for (var i = _parents.Count - 1; i >= 0; i--)
            {
                var resources = _parents[i] as ResourceDictionary ?? (_parents[i] as Element)?.Resources;
                if (resources != null && resources.TryGetValue(key, out var value))
                {
                    return value;
                }
            }
            for (var element = _parents.OfType<Element>().FirstOrDefault()?.Parent; element != null; element = element.Parent)
            {
                if (element.Resources.TryGetValue(key, out var value))
                {
                    return value;
                }
            }
            if (Application.Current?.Resources.TryGetValue(key, out var global) == true)
            {
                return global;
            }
            throw new XamlParseException($"StaticResource {key} nicht gefunden.");
        }

        private static (string Name, List<string> Positional, Dictionary<string, string> Named) ParseMarkup(string text)
        {
            var body = text.Trim().Substring(1, text.Trim().Length - 2).Trim();
            var space = body.IndexOfAny(new[] { ' ', ',' });
            var name = space < 0 ? body : body.Substring(0, space);
            var positional = new List<string>();
            var named = new Dictionary<string, string>();
            var rest = space < 0 ? "" : body.Substring(space);
            var current = new StringBuilder();
            var depth = 0;
            void Flush()
            {
                var item = current.ToString().Trim();
                current.Clear();
                if (item.Length == 0)
                {
                    return;
                }
                var equals = item.IndexOf('=');
                var brace = item.IndexOf('{');
                if (equals > 0 && (brace < 0 || equals < brace))
                {
                    named[item.Substring(0, equals).Trim()] = item.Substring(equals + 1).Trim();
                }
                else
                {
                    positional.Add(item);
                }
            }
            var quoted = false;
            foreach (var c in rest)
            {
                quoted ^= c == '\'';
                depth += quoted ? 0 : c == '{' ? 1 : c == '}' ? -1 : 0;
                if (c == ',' && depth == 0 && !quoted)
                {
                    Flush();
                }
                else
                {
                    current.Append(c);
                }
            }
            Flush();
            return (name, positional, named);
        }
    }
}
