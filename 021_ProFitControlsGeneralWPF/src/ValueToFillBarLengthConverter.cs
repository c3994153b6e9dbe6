/*
 * Computes one dimension of a side's fill bar from a twelve-value multi-binding whose order must
 * be kept. The values are included sides, visible flag, side-included flag, minimum-line flag,
 * percent, mixed-average flag, left-to-right flag, average, side value, parent control,
 * orientation and original sender. The cross-axis dimension is the thumb size, while the length
 * along the axis comes from the parent's ConvertValueToLengthAlongAxis. Any excluded side, hidden
 * bar or bad input gives 0.
 */
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Controls.General.WPF
{
    public class ValueToFillBarLengthConverter : IMultiValueConverter
    {
        public FittingSide ThisSide { get; set; }
        /// <summary>
        /// True when the bound property is Width and false when it is Height. Together with the
        /// orientation, this decides whether the result is thickness or length.
        /// </summary>
        public bool IsWidth { get; set; }
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                FittingSide sidesIncluded = (FittingSide)values[0];
                bool fillBarIsVisible = (bool)values[1];
                bool sideIsIncluded = (bool)values[2];
                bool isMinimumLine = (bool)values[3];
                double sidePercentBasedOnMaxMin = (double)values[4];
                bool usesMixedAverage = (bool)values[5];
                bool MixedSideLeftIsAssignedToRight = (bool)values[6];
                double averageValue = (double)values[7];
                double sideValue = (double)values[8];
                BinauralPositionControl parentControl = (BinauralPositionControl)values[9];
                System.Windows.Controls.Orientation orientation = (System.Windows.Controls.Orientation)values[10];
                BinauralPositionControl originalSender = (BinauralPositionControl)values[11];

                SideHelper sides = new SideHelper(sidesIncluded);
                // A side outside the included sides gets no bar at all.
                if (!sides.IsSideIncluded(ThisSide))
                {
                    return 0d;
                }

                if (fillBarIsVisible == false || sideIsIncluded == false)
                {
                    return 0d;
                }
                else
                {
                    // Width of a vertical bar or height of a horizontal one. A side included
                    // alone, or single-sided usage, gets the full ThumbDiameter; two sides sharing
                    // the axis get ThumbRadius each.
                    if (orientation == System.Windows.Controls.Orientation.Horizontal && !IsWidth ||
                        orientation == System.Windows.Controls.Orientation.Vertical && IsWidth)
                    {
                        return sidesIncluded == ThisSide || originalSender.IsSingleSidedUsage() ? parentControl.ThumbDiameter : parentControl.ThumbRadius;
                    }
                    else
                    {
                        // A minimum line at exactly Minimum has zero length. Otherwise the axis
                        // length is scaled by the percent: 200 pixels at 50 gives 100.
                        if (isMinimumLine)
                        {
                            if (sideValue == parentControl.Minimum)
                            {
                                return 0d;
                            }
                            else
                            {
                                return parentControl.ConvertValueToLengthAlongAxis(sideValue) * sidePercentBasedOnMaxMin / 100;
                            }
                        }
                        else
                        {
                            // Outside minimum-line mode, only mixed-average bars get a length. The
                            // average is used when MixedSideLeftIsAssignedToRight is set, and the
                            // side's own value otherwise; all other cases fall through to 0.
                            if (usesMixedAverage)
                            {
                                double v = MixedSideLeftIsAssignedToRight ? averageValue : sideValue;
                                return parentControl.ConvertValueToLengthAlongAxis(v);
                            }
                        }
                    }
                }

            }
            catch
            {
            }
            return 0d;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
