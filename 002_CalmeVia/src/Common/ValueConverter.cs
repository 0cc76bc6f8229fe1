/*
 * Two one-way WPF converters that compare a bound double with a number passed as the string
 * converter parameter. Each returns false when either input has another type or the parameter does
 * not parse.
 */
using System;
using System.Windows.Data;

namespace CalmeVia.Common
{
    public class GreaterThanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double && parameter is string)
            {
                double doubleValue = (double)value;
                // The parse uses the current culture, not the culture argument. For example, value
                // 120.0 with parameter "100" returns true.
                if (double.TryParse(parameter as string, out double doubleParameter))
                {
                    return doubleValue > doubleParameter;
                }
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A comparison result cannot be turned back into a number, so only one-way bindings
            // can use this converter.
            throw new NotSupportedException();
        }
    }
    public class LessThanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double && parameter is string)
            {
                double doubleValue = (double)value;
                if (double.TryParse(parameter as string, out double doubleParameter))
                {
                    // The test is strict: a value equal to the parameter returns false, here and
                    // in GreaterThanConverter.
                    return doubleValue < doubleParameter;
                }
            }
            return false;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
