/*
 * Works out a translation offset for a side button by blending the offset of a start side toward
 * the offset of an end side. The size of the offset is the larger of two shift values plus one.
 * The sign comes from getOffset. The blend factor sets how far the result has moved from the start
 * offset to the end offset.
 */
using System;
using System.Windows.Data;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    public class SideButtonTranslateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Direct unboxing: indexes 0 to 2 must hold boxed doubles, or the cast throws.
            var shift0 = (double)values[0];
            var shift1 = (double)values[1];
            var multRatio = (double)values[2];
            // Index 4 is the end side and index 3 the start side. A value that is not a
            // FittingSide becomes Undefined, which getOffset handles like Left.
            var endSide = values[4] is FittingSide fittingSide
                ? fittingSide
                : FittingSide.Undefined;
            var startSide = values[3] is FittingSide fittingSide1
                ? fittingSide1
                : FittingSide.Undefined;
            double maxShift = Math.Max(shift0, shift1);

            var other = 0;
            int extra = 1; // Give a little extra shift room beyond the maximum shift.

            var standardOffset = maxShift + other + extra;

            var start = getOffset(startSide, standardOffset);
            var end = getOffset(endSide, standardOffset);

            // Example: shifts 4 and 6 give an offset of 7. Start Right gives -7 and end Binaural
            // gives 0, so a ratio of 0.5 returns -3.5.
            return start + ((end - start) * multRatio);
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Binaural sits at zero and Right is negative. Every other side, including Undefined, is
        /// positive.
        /// </summary>
        private double getOffset(FittingSide side, double standardOffset)
        {
            switch (side)
            {
                case FittingSide.Binaural:
                    return 0;

                case FittingSide.Right:
                    return standardOffset * -1;

                default:
                    return standardOffset;
            }
        }
    }
}
