using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    /// <summary>
    /// Turns a number of pixels, given as the converter parameter, into a uniform margin scaled by the bound size
    /// factor; without a size factor the pixels are used as they are.
    /// </summary>
    public class PixelPlusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double pixels = System.Convert.ToDouble(parameter ?? 0, CultureInfo.InvariantCulture);
            double factor = value is double d ? d : 1d;
            return new Thickness(pixels * factor);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
