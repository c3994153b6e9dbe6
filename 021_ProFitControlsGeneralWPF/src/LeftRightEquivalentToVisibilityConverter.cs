/*
 * Turns "left and right values coincide" into a Visibility. The values are the supported side, the
 * left value, the right value and an uninitialized flag. VisibleWhenEquivalent flips which outcome
 * is Visible.
 */
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Controls.General.WPF
{
    public class LeftRightEquivalentToVisibilityConverter : IMultiValueConverter
    {
        public bool VisibleWhenEquivalent { get; set; }
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                FittingSide sideSupported = (FittingSide)values[0];
                double leftValue = (double)values[1];
                double rightValue = (double)values[2];
                bool isUninitialized = (bool)values[3];
                // Equivalence needs binaural support, exactly equal doubles and initialized
                // values; bad input counts as not equivalent.
                if (sideSupported == FittingSide.Binaural && leftValue == rightValue && isUninitialized == false)
                {
                    return VisibleWhenEquivalent ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch
            {
            }
            return VisibleWhenEquivalent ? Visibility.Collapsed : Visibility.Visible;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
