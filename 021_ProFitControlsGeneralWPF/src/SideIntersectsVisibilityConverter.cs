/*
 * Gives OnTrue when SideHelper finds that the bound FittingSide intersects the parameter
 * FittingSide, and OnFalse when it does not or when either input is not a FittingSide.
 */
using System;
using System.Windows;
using System.Windows.Data;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    public class SideIntersectsVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Unset, so it defaults to Visible. OnFalse defaults to Hidden, which keeps layout space.
        /// </summary>
        private Visibility _OnTrue;
        private Visibility _OnFalse = Visibility.Hidden;

        public SideIntersectsVisibilityConverter()
        {
        }

        public Visibility OnTrue { get => _OnTrue; set => _OnTrue = value; }

        public virtual Visibility OnFalse { get => _OnFalse; set => _OnFalse = value; }

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A Side value or a string parameter does not match these patterns and yields OnFalse.
            if (value is FittingSide side
                && parameter is FittingSide tested)
            {
                return new SideHelper(side).DoesSideIntersect(tested)
                    ? OnTrue
                    : OnFalse;
            }
            else
            {
                return OnFalse;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
