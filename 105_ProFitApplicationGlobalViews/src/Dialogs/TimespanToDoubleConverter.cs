/*
 * Converts both ways between a TimeSpan and a double counting seconds, for WPF bindings. Convert
 * and ConvertBack both call ConvertValue, which picks the direction from the runtime type of the
 * value, not from targetType. For example, a double of 90 becomes 00:01:30, and a TimeSpan of one
 * and a half minutes becomes 90. The parameter and culture are ignored.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.GlobalViews.Dialogs
{
    public class TimespanToDoubleConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertValue(value, targetType);
        }

        private static object ConvertValue(object value, Type targetType)
        {
            // A null value yields the zero of the requested target type, either TimeSpan.Zero or
            // 0.0; any other target type throws.
            if (value is null)
            {
                if (targetType == typeof(TimeSpan))
                {
                    return TimeSpan.Zero;
                }
                if (targetType == typeof(double))
                {
                    return 0.0;
                }
                throw new Exception("The value must be a double or a timespan, but a " + targetType.FullName + " was expected");
            }
            else if (value is double)
            {
                var intValue = (double)value;
                return ConvertDecimalToTimespan(intValue);
            }
            else if (value is TimeSpan)
            {
                var tsValue = (TimeSpan)value;
                return ConvertTimespanToDecimal(tsValue);
            }
            // Any value that is neither a double nor a TimeSpan throws, including an int or a
            // string.
            throw new Exception("The value must be a double or a timespan, but a " + value.GetType().FullName + " was provided");
        }

        private static double ConvertTimespanToDecimal(TimeSpan ts)
        {
            return ts.TotalSeconds;
        }

        private static TimeSpan ConvertDecimalToTimespan(double d)
        {
            // TimeSpan.FromSeconds throws OverflowException when the seconds fall outside the
            // TimeSpan range and ArgumentException for NaN.
            return TimeSpan.FromSeconds(d);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertValue(value, targetType);
        }

        #endregion IValueConverter Members
    }
}
