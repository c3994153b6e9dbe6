/*
 * Gives the max output curve a dashed stroke and every other known display option a solid one, by
 * returning either a dash array or null. Unknown options throw.
 */
using PRINOZO.Fitting.Services.RealTime;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Components;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.RealTime
{
    [ValueConversion(typeof(DisplayOption), typeof(DoubleCollection))]
    public class DisplayOptionToStrokeDashArrayConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var displayItem = (DisplayOption)value;

            switch (displayItem)
            {
                case DisplayOption.AudiometricThresholds:
                case DisplayOption.SoftTarget:
                case DisplayOption.AverageTarget:
                // Null leaves StrokeDashArray empty, which WPF draws as a solid line.
                case DisplayOption.LoudTarget: return null;
                case DisplayOption.MaxOutput:
                    // Dash and gap lengths are multiples of the stroke thickness. With the 3.5
                    // thickness set for max output, each dash is 10.5 units long and each gap 3.5.
                    DoubleCollection dashArray = new DoubleCollection();
                    dashArray.Add(3);
                    dashArray.Add(1);
                    return dashArray;

                default: throw new InvalidOperationException("Invalid DisplayOption passed into Converter.");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

}
