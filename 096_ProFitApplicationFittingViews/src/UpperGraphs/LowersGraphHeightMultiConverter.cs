using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    /// <summary>
    /// The height of the lower graphs' display selection control from its view model and the legacy product lines the
    /// view names. The heights for those product lines are not known, nor is the fitted device's product line, so
    /// the control sizes to its content (NaN, Auto) for every input.
    /// </summary>
    public class LowersGraphHeightMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return double.NaN;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
