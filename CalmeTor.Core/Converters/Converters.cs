/*
 * Value converters for bindings. They turn blank text into null and presence or emptiness into
 * booleans, dates and tours into fixed German text, and countries abroad into their names. Enums
 * become their descriptions, and a field requirement becomes whether a time may be empty.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using CalmeTor.Core.Models;
using MvvmCross.Converters;

namespace CalmeTor.Core.Converters
{
    /// <summary>A blank text as no text, so that a label for it hides.</summary>
    public class EmptyStringToNullConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
            => string.IsNullOrWhiteSpace(value) ? null : value;

        /// <summary>
        /// Passes the text back unchanged, so a blank entry is not turned back into null.
        /// </summary>
        protected override string ConvertBack(string value, Type targetType, object parameter, CultureInfo culture) => value;
    }

    public class StringIsNullOrWhiteSpaceToBooleanConverter : MvxValueConverter<string, bool>
    {
        protected override bool Convert(string value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrWhiteSpace(value);
    }

    public class NotNullConverter : IMvxValueConverter
    {
        /// <summary>
        /// True for any non-null value, including empty strings and zero.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;

        /// <summary>
        /// Only for one-way bindings; binding back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class CollectionNotEmptyConverter : MvxValueConverter<IEnumerable, bool>
    {
        protected override bool Convert(IEnumerable value, Type targetType, object parameter, CultureInfo culture)
            => value?.Cast<object>().Any() == true;
    }

    /// <summary>A date as the German short date; no date as no text.</summary>
    public class DateStringConverter : MvxValueConverter<DateTime?, string>
    {
        protected override string Convert(DateTime? value, Type targetType, object parameter, CultureInfo culture)
            => value?.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
    }

    /// <summary>The country's name, shown only for a country abroad.</summary>
    public class CountryNameConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
            => string.IsNullOrWhiteSpace(value) || value == new Country(Country.GermanyCode).Name ? null : value;
    }

    /// <summary>An enum value by its [Description], or its name.</summary>
    public class EnumToDescriptionConverter : MvxValueConverter<IConvertible, string>
    {
        protected override string Convert(IConvertible value, Type targetType, object parameter, CultureInfo culture)
            => value is Enum ? value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString() : value?.ToString();
    }

    /// <summary>Whether a tour is locked (finished or transferred), as the user reads it.</summary>
    public class TourLockStringConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool value, Type targetType, object parameter, CultureInfo culture)
            => value ? "Abgeschlossen, nicht mehr änderbar" : "Läuft";
    }

    public class TourStartConverter : MvxValueConverter<Tour, string>
    {
        protected override string Convert(Tour value, Type targetType, object parameter, CultureInfo culture)
            => value == null ? null : string.Format(CultureInfo.InvariantCulture, "Tour vom {0:dd.MM.yyyy HH:mm}", value.StartDate);
    }

    /// <summary>A time that is not required may stay empty.</summary>
    public class FieldRequirementToNullableConverter : MvxValueConverter<FieldRequirementState, bool>
    {
        protected override bool Convert(FieldRequirementState value, Type targetType, object parameter, CultureInfo culture)
            => value != FieldRequirementState.Required;
    }
}
