/*
 * Chooses the horizontal alignment of one side's fill bar from the orientation and from whether
 * the value is above the default minimum, given in that order in the multi-binding. ThisSide
 * matters only for vertical orientation.
 */
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Controls.General.WPF
{
    public class FillBarHorizontalAlignmentConverter : IMultiValueConverter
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
                    // When vertical, the value is ignored: the Left side aligns right, and every
                    // other side aligns left.
                    case System.Windows.Controls.Orientation.Vertical:
                        {
                            return ThisSide == FittingSide.Left ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left;
                        }
                    default:
                        {
                            // When horizontal, or for any other orientation value, the bar aligns
                            // right above the default minimum and left otherwise.
                            return valueAboveDefaultMinimum ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left;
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
