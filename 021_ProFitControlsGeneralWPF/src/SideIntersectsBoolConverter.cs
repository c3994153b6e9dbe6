/*
 * Gives OnIntersects when SideHelper reports that the bound side intersects the parameter side,
 * and its negation otherwise.
 */
using System;
using System.Windows.Data;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    public class SideIntersectsBoolConverter : IValueConverter
    {
        /// <summary>
        /// Setting this to false inverts the output, so intersecting sides give false.
        /// </summary>
        public bool OnIntersects { get; set; }

        public SideIntersectsBoolConverter()
        {
            OnIntersects = true;
        }

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Input that is not a FittingSide falls to the negated result, not to a separate
            // value.
            if (value is FittingSide side
                && parameter is FittingSide tested
                && new SideHelper(side).DoesSideIntersect(tested))
            {
                return OnIntersects;
            }
            else
            {
                return !OnIntersects;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
