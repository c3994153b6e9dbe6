/*
 * Shows an element only when the bound side covers the side given as the converter parameter, and
 * collapses it otherwise.
 */
using ProFit.Framework.Components;
using System;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.RealTime
{
    [ValueConversion(typeof(FittingSide), typeof(System.Windows.Visibility))]
    public class SideToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Casting parameters to desired type.
            FittingSide toBeComparedTo = (FittingSide)parameter;
            // The parameter must be a FittingSide value, not text, or the casts throw. Example:
            // parameter Left with value Both intersects to Left and is Visible, while value Right
            // gives Collapsed.
            FittingSide thisSide = (FittingSide)value;

            // Since Both equals Right and Left, we simply find the intersection.
            return (new SideHelper(toBeComparedTo).GetIntersection(thisSide) == toBeComparedTo) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
