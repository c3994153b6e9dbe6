/*
 * Converts between a ReferenceGainCompression value and a bool for WPF bindings, so that a check
 * box or radio button can stand for one compression type.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace ProFit.Application.FittingViews.HearingAidTest
{
    public class CompressionToBoolConverter : IValueConverter
    {
        public ReferenceGainCompression CompressionType { get; set; }
        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True only when the bound value equals the CompressionType this converter instance
            // was configured with.
            return value.Equals(this.CompressionType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value)
            {
                return this.CompressionType;
            }

            // A false check leaves the source unchanged, so clearing one option does not overwrite
            // the value another option set.
            return Binding.DoNothing;
        }
    }
}
