/*
 * Maps a BatteryState to one of two configurable Visibility values, returning
 * OnBatteryStateMatched only when the bound value equals the converter parameter; converting back
 * is not supported.
 */
namespace ProFit.Application.GlobalViews.Toast
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using ProFitStringEnums;

    public class BatteryStateToVisibiltyConverter : IValueConverter
    {
        public Visibility OnBatteryStateMatched { get; set; }

        public Visibility OnBatteryStateNotMatched { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both operands must be boxed BatteryState values, so a string parameter, null or any
            // other type gives the not-matched result.
            if (value is BatteryState && parameter is BatteryState && (BatteryState)value == (BatteryState)parameter)
            {
                return OnBatteryStateMatched;
            }

            return OnBatteryStateNotMatched;            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
