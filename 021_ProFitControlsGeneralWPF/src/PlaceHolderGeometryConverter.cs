/*
 * Picks the circle geometry for one side's placeholder from the parent control's resources. Values
 * are read in the order parent control, supported side, left value, right value, uninitialized
 * flag, current side. Half circles are used only when both sides sit on the same value in binaural
 * mode; otherwise the full circle is used.
 */
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Controls.General.WPF
{
    public class PlaceHolderGeometryConverter : IMultiValueConverter
    {
        public FittingSide Side { get; set; }
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Read outside the try so the final fallback can still use it. It is null when
            // values[0] is not a BinauralPositionControl.
            BinauralPositionControl parentControl = values[0] is BinauralPositionControl ? values[0] as BinauralPositionControl : null;
            try
            {
                FittingSide sideSupported = (FittingSide)values[1];
                double leftValue = (double)values[2];
                double rightValue = (double)values[3];
                bool isUninitialized = (bool)values[4];
                FittingSide currentSide_addBack = (FittingSide)values[5];
                // A current side of Left, Right or any value other than Binaural always gets the
                // full circle.
                if (currentSide_addBack != FittingSide.Binaural)
                {
                    return parentControl.Resources["_fullCircleGeometry"];
                }
                else
                {
                    // Equal, initialized binaural values share one spot, so each side draws half.
                    // Horizontal gives Left the bottom half and other sides the top half; vertical
                    // gives Left the left half and other sides the right half.
                    if (sideSupported == FittingSide.Binaural && leftValue == rightValue && isUninitialized == false)
                    {
                        if (parentControl.Orientation == System.Windows.Controls.Orientation.Horizontal)
                        {
                            return Side == FittingSide.Left ? parentControl.Resources["_bottomHalfCircleGeometry"] : parentControl.Resources["_topHalfCircleGeometry"];
                        }
                        else
                        {
                            return Side == FittingSide.Left ? parentControl.Resources["_leftHalfCircleGeometry"] : parentControl.Resources["_rightHalfCircleGeometry"];
                        }
                    }
                }
            }
            catch
            {

            }
            // Also reached after exceptions; it yields null when no parent control was passed.
            return (parentControl == null ? null : parentControl.Resources["_fullCircleGeometry"]);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
