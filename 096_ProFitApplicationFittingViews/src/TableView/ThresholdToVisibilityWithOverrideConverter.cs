using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.TableView {
    /// <summary>
    /// Will convert an array of value to a visibility based on the elements of the array as both being a double (to be compared with threshold) and bool (to be checked to override the visibility)
    /// </summary>
    public class ThresholdToVisibilityWithOverrideConverter : IMultiValueConverter {
        public double Threshold { get; set; }
        public bool LessThan { get; set; }

        public ThresholdToVisibilityWithOverrideConverter() {
            // Default threshold of 25; XAML can set both properties.
            this.Threshold = 25;
            this.LessThan = false;
        }

        /// <summary>
        /// values[0] must be a boxed double; any other type, or an empty array, gives Collapsed.
        /// When LessThan is false the threshold itself counts as visible.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            Visibility returnValue = Visibility.Collapsed;
            try {
                double primaryValue = (double)values[0];
                if (LessThan) {
                    returnValue = (primaryValue < this.Threshold) ? Visibility.Visible : Visibility.Collapsed;
                } else {
                    returnValue = (primaryValue >= this.Threshold) ? Visibility.Visible : Visibility.Collapsed;
                }

                // Check to see if a visibility override is received
                try {
                    if (values.Count() > 1) {
                        if ((bool)values[1]) {
                            returnValue = Visibility.Visible;
                        }
                    }
                } catch { }

            } catch { return Visibility.Collapsed; }
            return returnValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }

}
