/*
 * Appends the translated total duration text, lowercased in the current UI culture, to the bound
 * string after a space.
 */
using ProFit.Framework.Components;
using ProFitStringEnums;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.GainAcclimation
{
    /// <summary>
    /// Produces a translated TOTAL DURATION message
    /// </summary>
    public class TotalDurationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a string becomes null and adds nothing, so the result starts
            // with the space. A null translation leaves only the value followed by a trailing
            // space.
            string str = value as string;
            string totalDurationStr = UITranslator.GetString(ProFitStringKeys.RIC_TOTAL_DURATION_MONTHS);
            return str + " " + totalDurationStr?.ToLower(CultureInfo.CurrentUICulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
