using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Converter helper class to translate a grid line value into the text to display under it on the X axis: the
    /// value as a whole number (125, 1000, 8000).
    /// </summary>
    public class XAxisValueToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a double, including null, gets an empty label, as on the Y axis.
            if (value is not double d)
            {
                return string.Empty;
            }

            return string.Format(CultureInfo.InvariantCulture, "{0:0}", d);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
