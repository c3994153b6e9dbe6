/*
 * Decides whether the thumb for this converter's Side is visible. It reads included sides,
 * left-enabled, right-enabled and current side, in that order. First it builds the set of sides
 * that are both included and enabled. Then it shows a thumb only for the opposite enabled side
 * when a single side is current. When Binaural is current, it shows a thumb only for the side
 * equal to that set.
 */
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ProFit.Controls.General.WPF
{
    public class ThumbIsVisibleForSideConverter : IMultiValueConverter
    {
        public FittingSide Side { get; set; }
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                FittingSide sidesIncluded_add = (FittingSide)values[0];
                bool leftSideIsEnabled_add = (bool)values[1];
                bool rightSideIsEnabled_add = (bool)values[2];
                FittingSide currentSide = (FittingSide)values[3];
                // Starts empty; each included side that is also enabled is added.
                SideHelper sides = new SideHelper(FittingSide.None);
                if (sidesIncluded_add.IsSideIncluded(FittingSide.Left) && leftSideIsEnabled_add)
                {
                    sides.Add(FittingSide.Left);
                }
                if (sidesIncluded_add.IsSideIncluded(FittingSide.Right) && rightSideIsEnabled_add)
                {
                    sides.Add(FittingSide.Right);
                }
                // Any current side other than Binaural takes this branch.
                if (currentSide != FittingSide.Binaural)
                {
                    if (sides.IsSideIncluded(Side) && Side != FittingSide.Binaural)
                    {
                        // Only the side opposite the current one can show a thumb here. The
                        // current side's own thumb stays collapsed.
                        if ((currentSide == FittingSide.Left && Side == FittingSide.Right) ||
                            (currentSide == FittingSide.Right && Side == FittingSide.Left))
                        {
                            return Visibility.Visible;
                        }
                    }
                }
                else
                {
                    // When Binaural is current, Side must equal sides.Side exactly.
                    return sides.Side == Side ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch
            {
            }
            // Also returned after any exception from missing or mistyped values.
            return Visibility.Collapsed;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
