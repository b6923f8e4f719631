/*
 * Turns a resource name into an HTML source for a WebView by reading an embedded text resource
 * from this assembly; ConvertBack throws, so the binding is one-way.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Xamarin.Forms;

namespace CalmeTor.Forms.Converters
{
    public class LicenseToWebViewSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var assembly = typeof(LicenseToWebViewSourceConverter).GetTypeInfo().Assembly;
            // The bound value is appended to a fixed prefix, so "Licence.html" looks up
            // "CalmeTor.Forms.Resources.Licence.html"; a missing name gives a null stream and the
            // exception below.
            var stream = assembly.GetManifestResourceStream($"CalmeTor.Forms.Resources.{value}");

            if (stream == null)
            {
                throw new InvalidOperationException();
            }

            string text;
            using (StreamReader reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            return new HtmlWebViewSource { Html = text };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
