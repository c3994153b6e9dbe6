/*
 * Converts a bound input level into measurement-curve legend text through the translated
 * MeasurementCurveLegendFormat string, formatted with the current UI culture. Conversion back is
 * rejected.
 */
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    public class InputLevelToMeasurementCurveLegendTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The result stays null unless the value is a boxed, non-negative int. For example, 0
            // and 80 are both formatted, while -5 or a string value give null.
            string text = null;

            if (value is int)
            {
                var intValue = (int)value;

                if (intValue >= 0)
                {
                    text = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MeasurementCurveLegendFormat), intValue);
                }
            }

            return text;
        }

        /// <summary>
        /// This method is not supported in this converter
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
