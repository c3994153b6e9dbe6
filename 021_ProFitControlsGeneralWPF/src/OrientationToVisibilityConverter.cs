/*
 * Maps an Orientation to whichever Visibility is configured for it, for use as a one-way value
 * converter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ProFit.Controls.General.WPF
{
    public class OrientationToVisibilityConverter : IValueConverter
    {
        public System.Windows.Visibility OnHorizontal { get; set; }
        public System.Windows.Visibility OnVertical { get; set; }

        /// <summary>
        /// Both default to Collapsed, so an orientation left unset in XAML hides the element.
        /// </summary>
        public OrientationToVisibilityConverter()
        {
            OnHorizontal = Visibility.Collapsed;
            OnVertical = Visibility.Collapsed;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                Orientation orientation = (Orientation)value;
                if (orientation == Orientation.Horizontal)
                {
                    return OnHorizontal;
                }
                else if (orientation == Orientation.Vertical)
                {
                    return OnVertical;
                }
            }
            catch
            {
            }

            // Reached for null, for a value of another type, and for an orientation that is
            // neither Horizontal nor Vertical.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
