/*
 * Returns the stroke thickness of each display option's curve as a double: thresholds are
 * thinnest, the three targets are equal, and max output is thickest. Any other option throws.
 */
using PRINOZO.Fitting.Services.RealTime;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Components;
using System;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.RealTime
{
    [ValueConversion(typeof(DisplayOption), typeof(double))]
    public class DisplayOptionToStrokeThicknessConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var displayItem = (DisplayOption)value;

            switch (displayItem)
            {
                // Values are returned as boxed doubles, matching the double type of
                // StrokeThickness.
                case DisplayOption.AudiometricThresholds: return 1d;
                case DisplayOption.SoftTarget: return 2.5d;
                case DisplayOption.AverageTarget: return 2.5d;
                case DisplayOption.LoudTarget: return 2.5d;
                // Combined with the dash converter's 3 and 1, this gives the max output dashes of
                // 10.5 units and gaps of 3.5, because dash lengths scale by thickness.
                case DisplayOption.MaxOutput: return 3.5d;
                default: throw new InvalidOperationException("Invalid DisplayOption passed into Converter.");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

}
