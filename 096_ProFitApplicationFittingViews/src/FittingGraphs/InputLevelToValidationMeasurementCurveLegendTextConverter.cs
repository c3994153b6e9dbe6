/*
 * Converts a bound input level into legend text through the translated RealEarLevelFormat string.
 * It follows the same rules as the other curve legend converters, and conversion back throws.
 */
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    public class InputLevelToValidationMeasurementCurveLegendTextConverter : IValueConverter
    {
        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A boxed int of zero or more is the only input that produces text. For example, 70
            // becomes the format string filled with 70, and a null or negative value yields null.
            string text = null;

            if (value is int)
            {
                var intValue = (int)value;

                if (intValue >= 0)
                {
                    text = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RealEarLevelFormat), intValue);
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
