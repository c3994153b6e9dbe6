/*
 * Chooses the vertical alignment of one side's fill bar from the orientation and from whether the
 * value is above the default minimum, given in that order in the multi-binding. ThisSide matters
 * only for horizontal orientation.
 */
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Controls.General.WPF
{
    public class FillBarVerticalAlignmentConverter : IMultiValueConverter
    {
        public FittingSide ThisSide { get; set; }
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                System.Windows.Controls.Orientation orientation = (System.Windows.Controls.Orientation)values[0];
                bool valueAboveDefaultMinimum = (bool)values[1];
                switch (orientation)
                {
                    // When horizontal, the value is ignored: the Left side aligns to the bottom,
                    // and every other side aligns to the top.
                    case System.Windows.Controls.Orientation.Horizontal:
                        {
                            return ThisSide == FittingSide.Left ? System.Windows.VerticalAlignment.Bottom : System.Windows.VerticalAlignment.Top;
                        }
                    default:
                        {
                            // When vertical, the bar aligns to the top above the default minimum
                            // and to the bottom otherwise.
                            return valueAboveDefaultMinimum ? System.Windows.VerticalAlignment.Top : System.Windows.VerticalAlignment.Bottom;
                        }
                }

            }
            catch
            {
                return System.Windows.VerticalAlignment.Top;
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
