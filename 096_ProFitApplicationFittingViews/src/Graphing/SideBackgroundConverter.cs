/*
 * Makes a diagonal gradient brush between white and a light grey, with a direction that depends on
 * the side. The multi-value form takes a measurement flag and a FittingSide. The single-value form
 * ignores its input and uses UseRightStyle with the darker grey.
 */
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.Graphing
{
    public class SideBackgroundConverter : IValueConverter, IMultiValueConverter
    {
        public bool UseLeftStyle { get; set; }
        public bool UseRightStyle { get; set; }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Both values are unboxed directly, so the binding must supply a bool and a
            // FittingSide; any other object makes the cast throw.
            bool hasMeasurement = (bool)values[0];
            FittingSide side = (FittingSide)values[1];

            // 240 gives a slightly darker grey when a measurement exists, and 250 a paler one.
            byte byteValue = hasMeasurement ? (byte)240 : (byte)250;
            Color startColor = side == FittingSide.Right ? Colors.White : Color.FromRgb(byteValue, byteValue, byteValue);
            Color endColor = side == FittingSide.Right ? Color.FromRgb(byteValue, byteValue, byteValue) : Colors.White;

            // The last argument is the gradient angle in degrees.
            return new LinearGradientBrush(startColor, endColor, 45);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            byte byteValue = 240;
            Color startColor = UseRightStyle ? Colors.White : Color.FromRgb(byteValue, byteValue, byteValue);
            Color endColor = UseRightStyle ? Color.FromRgb(byteValue, byteValue, byteValue) : Colors.White;

            return new LinearGradientBrush(startColor, endColor, 45);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
