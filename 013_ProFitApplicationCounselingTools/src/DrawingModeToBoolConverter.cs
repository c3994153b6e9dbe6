using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace ProFit.Application.CounselingTools
{
    /// <summary>
    /// Converts between DrawingMode and bool.
    /// </summary>
    public class DrawingModeToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Converts a DrawingMode into a bool.
        /// </summary>
        /// <param name="value">DrawingMode</param>
        /// <returns>bool</returns>
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Only applies to converting to bool?.
            if (targetType == typeof(Nullable<bool>) ||
                targetType == typeof(bool))
            {
                // value must be a DrawingMode and parameter a mode name; an unknown name makes
                // Enum.Parse throw. Parsing ignores case, so "ellipse" matches Ellipse.
                DrawingMode mode = (DrawingMode)value;
                string convertParam = (string)parameter;
                DrawingMode paramMode =
                    (DrawingMode)Enum.Parse(typeof(DrawingMode), convertParam, true);

                // If the value matches the parameter then we return true.
                if (mode == paramMode)
                    return true;

                // Otherwise false.
                return false;
            }
            else
            {
                // Only bool and bool? targets are supported, which matches binding to a toggle
                // button's IsChecked.
                throw new Exception("This method converts a DrawingMode into a bool. You tried to convert to a type other than bool.");
            }
        }

        /// <summary>
        /// Converts a bool into a DrawingMode.
        /// </summary>
        /// <param name="value">bool</param>
        /// <returns>DrawingMode</returns>
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Only applies to converting back to DrawingMode.
            if (targetType == typeof(DrawingMode))
            {
                // True returns the parameter's mode and null maps to None; false, a button unchecked
                // because another was checked, leaves the mode as it is.
                bool? useValue = (bool?)value;
                string convertParam = (string)parameter;
                DrawingMode paramMode =
                    (DrawingMode)Enum.Parse(typeof(DrawingMode), convertParam, true);

                // If the value is true then return the matching DrawingMode parameter.
                if (useValue.HasValue)
                    return useValue.Value ? paramMode : Binding.DoNothing;

                // Otherwise return 'None'.
                return DrawingMode.None;
            }
            else
            {
                throw new Exception("This method converts a bool into a DrawingMode. You tried to convert to a type other than DrawingMode.");
            }
        }
    }
}
