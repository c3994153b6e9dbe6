using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace ProFit.Application.CounselingTools
{
    /// <summary>
    /// Converts the bool value of an IsChecked property into a visibility.
    /// Returns the visibility given as parameter if the IsChecked property is true.
    /// </summary>
    public class IsCheckedToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts between a bool and visibility.
        /// </summary>
        /// <param name="value">bool</param>
        /// <returns>visibility</returns>
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Only applies to converting to Visibility.
            if (targetType == typeof(Visibility))
            {
                // A null IsChecked, as from an indeterminate toggle, is handled like false.
                bool? isChecked = (bool?)value;
                string visibilityString = (string)parameter;
                // The parameter names the visibility wanted when checked, in any case; a missing
                // or unknown name throws.
                Visibility desiredVisibility =
                    (Visibility)Enum.Parse(typeof(Visibility), visibilityString, true);

                // The falseVisibility is Visible if the desired visibility is Hidden or Collapsed; otherwise it is Collapsed.
                Visibility falseVisibility =
                    (desiredVisibility == Visibility.Hidden || desiredVisibility == Visibility.Collapsed) ? Visibility.Visible : Visibility.Collapsed;

                // If the value is checked, we return the desired visibility.
                if (isChecked.HasValue && isChecked.Value)
                    return desiredVisibility;

                // Otherwise, the opposite.
                return falseVisibility;
            }
            else
            {
                throw new Exception("This method converts to a Visibility enum. Stop trying to make it do something else. Stop it. I said stop.");
            }
        }

        /// <summary>
        /// Converts visibility into a bool, but it should never be called.
        /// </summary>
        /// <param name="value">visibility</param>
        /// <returns>bool</returns>
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; any two-way binding that writes back will throw here.
            throw new NotSupportedException();
        }
    }
}
