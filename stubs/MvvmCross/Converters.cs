// Stand-in for MvvmCross' value converters and log provider.
using System;
using System.Globalization;

namespace MvvmCross.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        /// <summary>
        /// In this stub, a value that is neither null nor a TFrom gives null. MvvmCross' converter
        /// gives MvxBindingConstant.UnsetValue instead.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is TFrom from || value == null ? Convert(value == null ? default : (TFrom)value, targetType, parameter, culture) : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is TTo to || value == null ? ConvertBack(value == null ? default : (TTo)value, targetType, parameter, culture) : null;

        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}

namespace MvvmCross.Logging
{
    public interface IMvxLog
    {
        void Warn(string message);
    }

    public interface IMvxLogProvider
    {
        IMvxLog GetLogFor(string name);
    }

    public class MvxConsoleLogProvider : IMvxLogProvider
    {
        private class ConsoleLog : IMvxLog
        {
            public string Name { get; set; }
            public void Warn(string message) => Console.Error.WriteLine($"[{Name}] {message}");
        }

        public IMvxLog GetLogFor(string name) => new ConsoleLog { Name = name };
    }
}
