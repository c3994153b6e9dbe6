/*
 * Chooses an icon style from two bound sides. A one-sided first value maps directly to its own
 * style. A binaural first value flips to the style opposite the second side.
 */
using System;
using System.Windows;
using System.Windows.Data;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    public class SideSideToIconStyleConverter : IMultiValueConverter
    {
        public SideSideToIconStyleConverter()
        {
        }

        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both entries must be FittingSide values. Otherwise, or for None and Undefined, the
            // result is null.
            if (values[0] is FittingSide fittingSide
                && values[1] is FittingSide comparing)
            {
                switch (fittingSide)
                {
                    case FittingSide.Left:
                        return LeftIconStyle;

                    case FittingSide.Right:
                        return RightIconStyle;

                    case FittingSide.Binaural:
                        // Example: Binaural with comparing Left gives RightIconStyle, and with
                        // comparing Right gives LeftIconStyle. Any other comparing side gives
                        // BinauralIconStyle.
                        return comparing == FittingSide.Left
                            ? RightIconStyle
                            : (comparing == FittingSide.Right
                                ? LeftIconStyle
                                : BinauralIconStyle);
                }
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// These stay null unless set in markup, and a null style is returned as it is.
        /// </summary>
        public Style LeftIconStyle { get; set; }
        public Style RightIconStyle { get; set; }
        public Style BinauralIconStyle { get; set; }
    }
}
