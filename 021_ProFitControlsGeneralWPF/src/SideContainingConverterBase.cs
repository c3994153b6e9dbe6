/*
 * Base for converters that test whether the bound side includes the parameter side and return
 * OnContained or OnNotContained. The value and the parameter can each be a FittingSide or a Side.
 * A Side is first changed with ToFittingSide.
 */
using System;
using System.Windows.Data;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    public abstract class SideContainingConverterBase<T> : IValueConverter
    {
        public T OnContained { get; set; }
        public T OnNotContained { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            FittingSide sideOther;
            if (value is FittingSide side)
            {
                sideOther = side;
            }
            else if (value is Side sideState)
            {
                sideOther = sideState.ToFittingSide();
            }
            else
            {
                // When the value or the parameter is not a side, the result is boolean false, not
                // a T.
                return false;
            }

            FittingSide sideSelf;
            if (parameter is FittingSide fittingSide)
            {
                sideSelf = fittingSide;
            }
            else if (parameter is Side side1)
            {
                sideSelf = side1.ToFittingSide();
            }
            else
            {
                return false;
            }

            // The bound value is the side that must include the parameter side, so the order of
            // the two operands matters.
            return sideOther.IsSideIncluded(sideSelf)
                ? OnContained
                : OnNotContained;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
