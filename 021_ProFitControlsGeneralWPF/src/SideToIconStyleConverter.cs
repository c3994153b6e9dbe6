/*
 * Maps a FittingSide to one of three icon styles.
 */
using ProFit.Framework.Components;
using System;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Controls.General.WPF
{
    [ValueConversion(typeof(FittingSide), typeof(Style))]
    public class SideToIconStyleConverter : IValueConverter
    {
        public SideToIconStyleConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a FittingSide, and None, Undefined or other sides, give null.
            if (value is FittingSide fittingSide1)
            {
                switch (fittingSide1)
                {
                    case FittingSide.Left:
                        return LeftIconStyle;

                    case FittingSide.Right:
                        return RightIconStyle;

                    case FittingSide.Binaural:
                        return BinauralIconStyle;
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Unset styles are null, so a matching side can still give null.
        /// </summary>
        public Style LeftIconStyle { get; set; }
        public Style RightIconStyle { get; set; }
        public Style BinauralIconStyle { get; set; }
    }
}
