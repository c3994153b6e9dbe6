/*
 * Scales a 0–100 charge level, given as a double or int, to a width relative to MaxWidth, with the
 * result clamped between 10% and 100% of MaxWidth; ConvertBack turns a width back into a
 * percentage.
 */
using System;
using ProFitStringEnums;

namespace ProFit.Application.GlobalViews.Toast
{
    /// <summary>
    /// Converts an integer between 0 and 100 to a double, where 100 corresponds to
    /// the maximum width provided as a parameter, and 0 corresponds to 10% of maxium.
    /// </summary>
    public class DoubleToBatteryWidthConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value is double)
            {
                var result = 1.0;
                result = (double) value / 100.0;
                // Clamps the fraction to the range 0.1 to 1.0. With MaxWidth 200, a value of 50
                // gives 100, a value of 5 gives 20, and a value of 150 gives 200.
                result = result > 1.0 ? 1.0 : result;
                result = result < 0.1 ? 0.1 : result;

                return result * MaxWidth;
            }
            else if(value is int)
            {
                var result = 1.0;
                result = (int) value / 100.0;
                result = result > 1.0 ? 1.0 : result;
                result = result < 0.1 ? 0.1 : result;

                return result * MaxWidth;
            }

            // Any other type, including null, yields the full width.
            return MaxWidth;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double)
            {                
                // Reverses the scaling without clamping, so with MaxWidth 200 a width of 100
                // returns 50.
                return (double)value / MaxWidth * 100;
            }

            return 100;
        }

        private double _maxWidth = 0.0;
        public double MaxWidth
        {
            get { return _maxWidth; }
            set { _maxWidth = value; }
        }
    }
}
