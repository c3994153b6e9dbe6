/*
 * Returns OnMatch when the bound side equals the parameter side, and its negation otherwise.
 */
using System;
using System.Windows.Data;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    public class SideMatchingBoolConverter : IValueConverter
    {
        public SideMatchingBoolConverter()
        {
            OnMatch = true;
        }

        public bool OnMatch { get; set; }

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both casts throw unless the value and the parameter are boxed FittingSide values.
            FittingSide side = (FittingSide)value;
            FittingSide match = (FittingSide)parameter;
            return (side == match) ? OnMatch : !OnMatch;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the parameter side whatever the incoming value is.
            return (FittingSide)parameter;
        }
    }
}
