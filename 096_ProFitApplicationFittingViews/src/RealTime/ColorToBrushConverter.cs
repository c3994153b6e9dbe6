/*
 * Turns a System.Drawing colour into a solid WPF brush by copying its alpha, red, green and blue
 * channels one for one. Only this direction is supported.
 */
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Components;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.RealTime
{
    [ValueConversion(typeof(System.Drawing.Color), typeof(System.Windows.Media.Brush))]
    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-colour value makes the unboxing cast throw.
            System.Drawing.Color color = (System.Drawing.Color)value;
            return new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

}
