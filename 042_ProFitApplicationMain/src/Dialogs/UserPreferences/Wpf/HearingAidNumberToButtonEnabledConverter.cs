/*
 * Turns a string into whether it is non-empty, for a one-way enable binding; null gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    public class HearingAidNumberToButtonEnabledConverter : IValueConverter
    {
        public HearingAidNumberToButtonEnabledConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast expects a string value.
            return value != null && ((string)value).Length > 0;      
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
