/*
 * Shows an acoustic value pair's digital value as text with two decimals in the current culture,
 * for display only; any other value shows as an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.TechnicalToolbox.ValueConverters
{
    public class ValueToDigitalValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IReadOnlyAcousticValuePair<double> || value is ReadOnlyAcousticValuePair<double>)
            {
                // For example, 3.14159 becomes "3.14" under en-US and "3,14" under de-DE.
                return (value as IReadOnlyAcousticValuePair<double>)!.DigitalValue.ToString("F2", CultureInfo.CurrentCulture);
            }
            
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings using this converter must be one-way, as values can't be converted back.
            throw new NotSupportedException();
        }
    }
}
