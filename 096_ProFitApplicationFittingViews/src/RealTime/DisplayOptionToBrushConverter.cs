/*
 * Maps each display option to the solid brush for its curve: black for audiometric thresholds, and
 * a fixed RGB colour for each of soft, average and loud target and max output. Any other option
 * value throws, so a new option needs a case here and in the dash and thickness converters.
 */
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Components;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.RealTime
{
    [ValueConversion(typeof(DisplayOption), typeof(System.Windows.Media.Brush))]
    public class DisplayOptionToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The four colours are built on every call, and each call returns a new brush, so no
            // brush instance is shared between bindings.
            System.Windows.Media.Color maxOutputColor = System.Windows.Media.Color.FromRgb(39, 39, 39);
            System.Windows.Media.Color loudTargetColor = System.Windows.Media.Color.FromRgb(087, 87, 87);
            System.Windows.Media.Color averageTargetColor = System.Windows.Media.Color.FromRgb(132, 191, 68);
            System.Windows.Media.Color softTargetColor = System.Windows.Media.Color.FromRgb(55, 109, 181);

            // A null or non-DisplayOption value fails this cast before the switch.
            var displayItem = (DisplayOption)value;

            switch (displayItem)
            {
                case DisplayOption.AudiometricThresholds: return new SolidColorBrush(Colors.Black);
                case DisplayOption.SoftTarget: return new SolidColorBrush(softTargetColor);
                case DisplayOption.AverageTarget: return new SolidColorBrush(averageTargetColor);
                case DisplayOption.LoudTarget: return new SolidColorBrush(loudTargetColor);
                case DisplayOption.MaxOutput: return new SolidColorBrush(maxOutputColor);
                default: throw new InvalidOperationException("Invalid DisplayOption passed into Converter.");
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

}
