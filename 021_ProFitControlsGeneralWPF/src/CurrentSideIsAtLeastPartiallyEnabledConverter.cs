/*
 * Multi-binding converter that tells whether the current side covers at least one side that is
 * also enabled. It reads values in the order current side, left-enabled, right-enabled. A bad cast
 * or a short array lands in the empty catch, which gives the negative result.
 */
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ProFit.Controls.General.WPF
{
    public class CurrentSideIsAtLeastPartiallyEnabledConverter : IMultiValueConverter
    {
        /// <summary>
        /// When true, the result is Visibility.Visible or Collapsed; when false, it is a boxed true
        /// or false.
        /// </summary>
        public bool ReturnsVisibility { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                FittingSide currentSide_addBack = (FittingSide)values[0];
                bool leftSideIsEnabled_add = (bool)values[1];
                bool rightSideIsEnabled_add = (bool)values[2];

                SideHelper currentSide = new SideHelper(currentSide_addBack);
                if (currentSide.IsSideIncluded(FittingSide.Left) && leftSideIsEnabled_add)
                {
                    return ReturnsVisibility ? Visibility.Visible : true;
                }
                else if (currentSide.IsSideIncluded(FittingSide.Right) && rightSideIsEnabled_add)
                {
                    return ReturnsVisibility ? Visibility.Visible : true;
                }
            }
            catch
            {

            }
            // Reached when neither included side is enabled, and also after any exception while
            // reading the values.
            return ReturnsVisibility ? Visibility.Collapsed : false;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
