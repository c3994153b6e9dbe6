using System;
using System.Globalization;
using System.Windows.Data;

using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Converts Directonality enum to Boolean true or false if the thresold method matches this enum value
    /// </summary>
    public class DirectionalityToBoolConverter : IValueConverter
    {
        public MaxStableGainDirectionality DesiredDirectionality { get; set; }
        public bool OnMatchValue { get; set; }
        public bool OnNonMatchValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-directionality value counts as a non-match, so the OnNonMatchValue
            // result comes back.
            return (value is MaxStableGainDirectionality directionality
                                   && directionality == DesiredDirectionality) ? OnMatchValue : OnNonMatchValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only meaningful for a RadioButton-style binding where a checked button writes its
            // own directionality back; a bool other than OnMatchValue (the button unchecked) writes
            // nothing back.
            return value is bool isChecked && isChecked == OnMatchValue ? DesiredDirectionality : Binding.DoNothing;
        }
    }
}
