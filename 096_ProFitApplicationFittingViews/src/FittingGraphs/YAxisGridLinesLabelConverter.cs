using System;
using System.Globalization;
using System.Windows.Data;

using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Converter helper class to translate a grid line value into the text to
    /// display relative to it on the Y axis
    /// </summary>
    public class YAxisGridLinesLabelConverter : IValueConverter
    {
        /// <summary>Converts a double to a string</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Warning: For some reason we get a non-double value, return nothing
            if (value is not double d)
            {
                // Anything other than a double, including null, gets an empty label rather than an
                // exception.
                return string.Empty;
            }

            // Module the value and convert it to a string
            if (d == 0)
            {
                // The zero grid line is labelled with the comfort title text instead of a number.
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.VerifyComfortTitle);
            }
            // The "0;0" format has no minus sign in its negative section, so -10 and 10 both show
            // as "10"; fractions round, 12.6 shows as "13".
            return string.Format(CultureInfo.InvariantCulture, "{0:0;0}", d);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
