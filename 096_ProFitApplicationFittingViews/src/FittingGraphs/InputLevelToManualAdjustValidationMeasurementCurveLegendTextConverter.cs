/*
 * Converts a bound input level into legend text for a measurement curve, using the translated
 * RealEarManualAdjustLevelFormat string with the level as its only argument. The conversion works
 * one way only.
 */
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    public class InputLevelToManualAdjustValidationMeasurementCurveLegendTextConverter : IValueConverter
    {
        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null stays the result for anything that is not a boxed int or is negative, so the
            // target shows no text. For example, 65 is formatted into the string, while -1 gives
            // null.
            string text = null;

            if (value is int)
            {
                var intValue = (int)value;

                if (intValue >= 0)
                {
                    text = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RealEarManualAdjustLevelFormat), intValue);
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
