using System;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Shows OnEqual when the bound IOptionAdjustmentChoice has a Taper equal to Value, OnNotEqual
    /// when it differs, and OnNull for anything else.
    /// </summary>
    public class ValueToVisibilityConverter : IValueConverter
    {
        public Visibility OnEqual { get; set; }

        public Visibility OnNotEqual { get; set; }

        public Visibility OnNull { get; set; }

        /// <summary>
        /// Compared with exact double equality, so near values such as 0.1 + 0.2 against 0.3 count
        /// as not equal.
        /// </summary>
        public double Value { get; set; }

        public ValueToVisibilityConverter()
        {
            this.OnEqual = Visibility.Visible;
            this.OnNotEqual = Visibility.Hidden;
            this.OnNull = Visibility.Hidden;
            this.Value = 0;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and any other type give OnNull, which is Hidden by default.
            if (value is IOptionAdjustmentChoice)
            {
                return ((IOptionAdjustmentChoice)value).Taper == Value ? OnEqual : OnNotEqual;
            }
            else
            {
                return OnNull;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
