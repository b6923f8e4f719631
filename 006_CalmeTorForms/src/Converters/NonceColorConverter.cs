using System;
using System.Globalization;
using Xamarin.Forms;

namespace CalmeTor.Forms.Converters
{
    /// <summary>
    /// Converter to convert a nonce value into a colour to display.
    /// A nonce value is an array of bytes, of which each 3 consecutive bytes are interpreted
    /// as a colour (1 byte each for R, G and B).
    /// </summary>
    public class NonceColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is byte[] nonce))
            {
                throw new ArgumentException("value must be a byte array.");
            }

            int colourNumber;
            // The parameter may arrive as an int or as text such as a XAML string.
            if (parameter is int)
            {
                colourNumber = (int)parameter;
            }
            else
            {
                // Text that does not parse leaves colourNumber at 0, so the first colour is used.
                // A null parameter throws here.
                int.TryParse(parameter.ToString(), out colourNumber);
            }

            // Colour n starts at byte 3n, so colour 2 reads bytes 6, 7 and 8.
            colourNumber *= 3;

            // Dividing by 255 maps each byte from 0–255 onto the 0–1 range that Color takes.
            return new Color(nonce[colourNumber] / 255d, nonce[colourNumber + 1] / 255d, nonce[colourNumber + 2] / 255d);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
