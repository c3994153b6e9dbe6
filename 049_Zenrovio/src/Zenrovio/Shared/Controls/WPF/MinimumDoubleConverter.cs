using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// The smallest of the bound values that are doubles (the pie chart's size from its canvas's height and width);
    /// 0 when none is.
    /// </summary>
    public class MinimumDoubleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var doubles = (values ?? Array.Empty<object>()).OfType<double>().ToList();
            return doubles.Count == 0 ? 0d : doubles.Min();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
