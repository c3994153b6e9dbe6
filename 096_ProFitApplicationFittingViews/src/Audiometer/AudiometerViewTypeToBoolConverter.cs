/*
 * Two-way WPF converter between AudiometerViewType and a toggle's bool, with the bool that stands
 * for Threshold chosen by the OnThreshold and OnUCL properties.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.Audiometer
{
    /// <summary>Converts between Threshold/UCL properties or UCL/Threshold properties of an AudiometerControl and Threshold/UCL toggle control booleans</summary>
    public class AudiometerViewTypeToBoolConverter : IValueConverter
    {
        /// <summary>
        /// The defaults check a toggle for Threshold; setting OnThreshold false and OnUCL true
        /// makes the same converter drive a UCL toggle.
        /// </summary>
        public bool OnThreshold { get; set; }
        public bool OnUCL { get; set; }

        public AudiometerViewTypeToBoolConverter()
        {
            this.OnThreshold = true;
            this.OnUCL = false;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any view type other than Threshold maps to OnUCL; a value that is not an
            // AudiometerViewType throws on the cast.
            return (AudiometerViewType)value == AudiometerViewType.Threshold ? this.OnThreshold : this.OnUCL;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Example with the defaults: true gives Threshold and false gives UCL. If both flags
            // are equal, Convert gives the same bool for every view.
            return (bool)value == this.OnThreshold ? AudiometerViewType.Threshold : AudiometerViewType.UCL;
        }
    }
}
