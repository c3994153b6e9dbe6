/*
 * WPF one-way converter that shows an int frequency below 1000 as it is, and from 1000 upward
 * divided by 1000 with a "K" suffix; any other value falls back to ToString.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.DSLIOOptions
{
    public class FrequencyToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                var frequency = (int)value;
                if (frequency < 1000)
                {
                    return frequency.ToString(CultureInfo.CurrentCulture);
                }
                var hertz = (Double)frequency / 1000;
                // Example: 1500 gives "1.5K" and 2000 gives "2K", because "#.#" drops a zero
                // decimal.
                return hertz.ToString("#.#") + "K";
            }

            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Editing back through a binding is not supported and throws.
            throw new NotSupportedException();
        }
    }
}
