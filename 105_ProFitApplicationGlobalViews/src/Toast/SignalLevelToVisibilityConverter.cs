using System;
using System.Windows;

namespace ProFit.Application.GlobalViews.Toast
{
    /// <summary>
    /// Returns a visibility value to indicate whether the value passed is 
    /// greater or equal to the parameter.
    /// </summary>
    public class SignalLevelToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Both the value and the parameter must be present: the value is cast straight to int and
        /// the parameter parsed as a string, so null or another type throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var val = (int)value;
            // The parameter is parsed with the invariant culture, so the threshold reads the same
            // under every locale.
            var against = int.Parse((string)parameter, System.Globalization.CultureInfo.InvariantCulture);
            // Returns Hidden rather than Collapsed, so a missing signal bar keeps its space and
            // the other bars do not shift. For example, a value of 3 with parameter "4" gives
            // Hidden.
            return (val >= against) ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
