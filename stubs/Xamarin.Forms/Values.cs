// Stand-in for Xamarin.Forms' value types: colours, thicknesses, layout options, grid lengths, keyboards, fonts, image sources.
using System;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms
{
    /// <summary>
    /// Value types for layout and text that mostly match Xamarin.Forms, with three differences.
    /// First, Color.ToString gives the ToHex text, such as #FFFFFFFF for White, instead of the
    /// bracketed A, R, G, B listing. Second, FromHex takes whatever uint.Parse accepts: an empty
    /// string or "#" throws FormatException, and "#AB" becomes blue 171/255, where Xamarin.Forms
    /// returns Color.Default for text it cannot read. Third, a string converted to ImageSource
    /// always becomes a FileImageSource, while Xamarin.Forms makes a UriImageSource from an
    /// absolute non-file URI.
    /// </summary>
    public readonly struct Color
    {
        public Color(double r, double g, double b, double a = 1)
        {
            R = r;
            G = g;
            B = b;
            A = a;
            IsDefault = false;
        }

        private Color(bool isDefault) : this(-1, -1, -1, -1) => IsDefault = isDefault;

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public bool IsDefault { get; }

        public static Color Default { get; } = new Color(true);
        public static Color Transparent { get; } = new Color(1, 1, 1, 0);
        public static Color Black { get; } = new Color(0, 0, 0);
        public static Color White { get; } = new Color(1, 1, 1);
        public static Color Gray { get; } = FromHex("#808080");
        public static Color LightGray { get; } = FromHex("#D3D3D3");
        public static Color DarkGray { get; } = FromHex("#A9A9A9");
        public static Color Red { get; } = new Color(1, 0, 0);
        public static Color Green { get; } = FromHex("#008000");
        public static Color Blue { get; } = new Color(0, 0, 1);
        public static Color Orange { get; } = FromHex("#FFA500");
        public static Color Accent { get; } = FromHex("#3498DB");

        public static Color FromRgb(int r, int g, int b) => new Color(r / 255d, g / 255d, b / 255d);
        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);

        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
            {
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            }
            var value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            var alpha = hex.Length == 8 ? (value >> 24) / 255d : 1;
            return new Color(((value >> 16) & 0xFF) / 255d, ((value >> 8) & 0xFF) / 255d, (value & 0xFF) / 255d, alpha);
        }

        public string ToHex() => IsDefault ? "Default" : $"#{(int)(A * 255):X2}{(int)(R * 255):X2}{(int)(G * 255):X2}{(int)(B * 255):X2}";

        public override string ToString() => ToHex();
    }

    public readonly struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }
        public double HorizontalThickness => Left + Right;
        public double VerticalThickness => Top + Bottom;

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
    }

    public enum LayoutAlignment
    {
        Start,
        Center,
        End,
        Fill,
    }

    public readonly struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public enum GridUnitType
    {
        Absolute,
        Star,
        Auto,
    }

    public readonly struct GridLength
    {
        public GridLength(double value, GridUnitType type = GridUnitType.Absolute)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
    }

    public class Keyboard
    {
        private Keyboard(string name) => Name = name;

        public string Name { get; }

        public static Keyboard Default { get; } = new Keyboard(nameof(Default));
        public static Keyboard Text { get; } = new Keyboard(nameof(Text));
        public static Keyboard Numeric { get; } = new Keyboard(nameof(Numeric));
        public static Keyboard Telephone { get; } = new Keyboard(nameof(Telephone));
        public static Keyboard Email { get; } = new Keyboard(nameof(Email));
        public static Keyboard Url { get; } = new Keyboard(nameof(Url));
        public static Keyboard Chat { get; } = new Keyboard(nameof(Chat));
        public static Keyboard Plain { get; } = new Keyboard(nameof(Plain));

        public override string ToString() => Name;
    }

    [Flags]
    public enum FontAttributes
    {
        None = 0,
        Bold = 1,
        Italic = 2,
    }

    public enum NamedSize
    {
        Default,
        Micro,
        Small,
        Medium,
        Large,
        Body,
        Header,
        Title,
        Subtitle,
        Caption,
    }

    public enum TextAlignment
    {
        Start,
        Center,
        End,
    }

    public readonly struct Font
    {
        public Font(FontAttributes attributes, double fontSize)
        {
            FontAttributes = attributes;
            FontSize = fontSize;
        }

        public FontAttributes FontAttributes { get; }
        public double FontSize { get; }

        public static Font SystemFontOfSize(NamedSize size, FontAttributes attributes = FontAttributes.None)
            => new Font(attributes, Device.GetNamedSize(size, typeof(Label)));
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        public static implicit operator ImageSource(string file) => FromFile(file);
    }

    public sealed class ImageSourceConverter
    {
        public object ConvertFromInvariantString(string value) => ImageSource.FromFile(value);
    }

    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource));

        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }

        public override string ToString() => File;
    }

    public sealed class FontImageSource : ImageSource
    {
        public string Glyph { get; set; }
        public string FontFamily { get; set; }
        public Color Color { get; set; }
        public double Size { get; set; } = 30;

        public override string ToString() => Glyph;
    }
}
