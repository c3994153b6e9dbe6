using System;
using System.Globalization;
using System.Windows.Data;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// OnTrue for a true value, else OnFalse (a value that is no bool counts as false).
    /// </summary>
    public class BooleanToDoubleConverter : IValueConverter
    {
        public double OnTrue { get; set; }

        public double OnFalse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? OnTrue : OnFalse;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
