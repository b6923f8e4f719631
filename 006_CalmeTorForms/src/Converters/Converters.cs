/*
 * Holds shared converter instances for Xamarin.Forms bindings. Each field is static readonly, so
 * one object per field serves every binding that refers to it. All but the nonce colour converter
 * are MvvmCross converters from the core project, wrapped in MvxNativeValueConverter<T>, which
 * forwards calls to them unchanged.
 */
using CalmeTor.Core.Converters;
using MvvmCross.Converters;
using Xamarin.Forms;

namespace CalmeTor.Forms.Converters
{
    public static class Converters
    {
        /// <summary>
        /// This field is not wrapped: the NonceColorConverter found here is the one in this
        /// namespace, which already implements the Xamarin.Forms interface.
        /// </summary>
        public static readonly IValueConverter NonceColorConverter = new NonceColorConverter();
        /// <summary>
        /// The core types are named in full, so each field wraps the CalmeTor.Core converter even
        /// if a type of the same name exists in this namespace.
        /// </summary>
        public static readonly IValueConverter TourLockStringConverter = new MvxNativeValueConverter<CalmeTor.Core.Converters.TourLockStringConverter>();
        public static readonly IValueConverter FieldRequirementToNullableConverter = new MvxNativeValueConverter<CalmeTor.Core.Converters.FieldRequirementToNullableConverter>();
        public static readonly IValueConverter CollectionNotEmptyConverter = new MvxNativeValueConverter<CalmeTor.Core.Converters.CollectionNotEmptyConverter>();
        public static readonly IValueConverter TourStartConverter = new MvxNativeValueConverter<CalmeTor.Core.Converters.TourStartConverter>();
        public static readonly IValueConverter NotNullConverter = new MvxNativeValueConverter<CalmeTor.Core.Converters.NotNullConverter>();
        public static readonly IValueConverter EmptyStringToNullConverter = new MvxNativeValueConverter<CalmeTor.Core.Converters.EmptyStringToNullConverter>();
        public static readonly IValueConverter StringIsNullOrWhitespaceConverter = new MvxNativeValueConverter<CalmeTor.Core.Converters.StringIsNullOrWhiteSpaceToBooleanConverter>();
        public static readonly IValueConverter DateStringConverter = new MvxNativeValueConverter<CalmeTor.Core.Converters.DateStringConverter>();
        public static readonly IValueConverter CountryNameConverter = new MvxNativeValueConverter<CalmeTor.Core.Converters.CountryNameConverter>();
        public static readonly IValueConverter EnumToDescriptionConverter = new MvxNativeValueConverter<CalmeTor.Core.Converters.EnumToDescriptionConverter>();
    }
}
