/*
 * Decides whether one side's placeholder is visible. It reads the supported side, the current side
 * and the parent control, in that order.
 */
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Controls.General.WPF
{
    public class PlaceHolderVisibilityConverter : IMultiValueConverter
    {
        public FittingSide Side { get; set; }
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                FittingSide sideSupported = (FittingSide)values[0];
                FittingSide currentSide_addBack = (FittingSide)values[1];
                BinauralPositionControl parentControl = (BinauralPositionControl)values[2];
                // In single-sided usage, only the placeholder for the parent's SideSupported is
                // shown.
                if (parentControl.IsSingleSidedUsage())
                {
                    return parentControl.SideSupported == Side ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    // Otherwise it is hidden for the side currently selected and for sides the
                    // supported side does not include. Bad input also yields Collapsed.
                    return Side == currentSide_addBack || sideSupported.IsSideIncluded(Side) == false ? Visibility.Collapsed : Visibility.Visible;
                }
            }
            catch
            {
                return Visibility.Collapsed;
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
