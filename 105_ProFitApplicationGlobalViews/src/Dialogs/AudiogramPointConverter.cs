/*
 * Turns one frequency of an AudiogramSpectrum into display text for a binding, using the converter
 * parameter as the frequency key. A null spectrum, a missing frequency or the value -1 all give an
 * empty string. Unmeasured points use a translated format string, and measured points are shown as
 * a plain number.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Windows.Data;
using AudiogramDialog = ProFitStringEnums.ProFitStringKeys;

namespace ProFit.Application.GlobalViews.Dialogs
{
    /// <summary>
    /// IValueConverter for formatting AudiogramPoint data to a string
    /// </summary>
    public class AudiogramPointConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            AudiogramSpectrum spectrum = (AudiogramSpectrum)value;
            // The parameter must be a numeric string such as "1000". It is parsed before the null
            // check, so a bad parameter throws even when the spectrum is null.
            int FrequencyKey = System.Convert.ToInt32((string)parameter, CultureInfo.CurrentCulture);

            if (spectrum == null)
                return string.Empty;

            AudiogramPoint audiogramPoint;

            if (!spectrum.TryGetValue(FrequencyKey, out audiogramPoint))
                return string.Empty;

            // A value of -1 is shown as blank, in the same way as a missing frequency.
            if (audiogramPoint.Value == -1)
                return string.Empty;

            if (audiogramPoint.AudiogramPointType == AudiogramPointType.Unmeasured)
                return String.Format(CultureInfo.CurrentCulture, UITranslator.GetString(AudiogramDialog.AudiogramPointConverter_UnmeasuredString), audiogramPoint.Value);
            
            return System.Convert.ToString(audiogramPoint.Value, CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
