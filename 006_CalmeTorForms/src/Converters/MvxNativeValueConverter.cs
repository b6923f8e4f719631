/*
 * Lets MvvmCross converters be used in Xamarin.Forms bindings by passing each Convert and
 * ConvertBack call, with its arguments unchanged, to the wrapped converter.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using Xamarin.Forms;

namespace CalmeTor.Forms.Converters
{
    public class MvxNativeValueConverter : IValueConverter
    {
        public MvxNativeValueConverter(IMvxValueConverter wrapped)
        {
            Wrapped = wrapped;
        }

        protected IMvxValueConverter Wrapped { get; }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Wrapped.Convert(value, targetType, parameter, culture);
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Wrapped.ConvertBack(value, targetType, parameter, culture);
        }
    }

    /// <summary>
    /// Builds its own TWrapped with the parameterless constructor, so each adapter owns a separate
    /// converter.
    /// </summary>
    public class MvxNativeValueConverter<TWrapped> : MvxNativeValueConverter
        where TWrapped : IMvxValueConverter, new()
    {
        public MvxNativeValueConverter()
            : base(new TWrapped())
        {
        }

        /// <summary>
        /// The cast cannot fail, because the constructor above always passes a TWrapped to the
        /// base.
        /// </summary>
        protected new TWrapped Wrapped => (TWrapped)base.Wrapped;
    }
}
