using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.DataLogging
{
    /// <summary>
    /// Turns a bool into its opposite both ways (the pie chart binds a piece's IsEnabled as "is disabled"); a value
    /// that is no bool passes through unchanged.
    /// </summary>
    public class BoolInverterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b ? !b : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b ? !b : value;
        }
    }
}
