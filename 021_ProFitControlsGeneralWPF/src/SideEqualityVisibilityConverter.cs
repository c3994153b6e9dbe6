/*
 * Returns OnTrue only when the bound value and the parameter are the same FittingSide, and OnFalse
 * in every other case.
 */
using System;
using System.Windows;
using System.Windows.Data;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    public class SideEqualityVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Left at default, which for Visibility is Visible.
        /// </summary>
        private Visibility _OnTrue;
        private Visibility _OnFalse = Visibility.Hidden;

        public SideEqualityVisibilityConverter()
        {
        }
        public Visibility OnTrue { get => _OnTrue; set => _OnTrue = value; }

        public virtual Visibility OnFalse { get => _OnFalse; set => _OnFalse = value; }

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both operands must be FittingSide values. A Side, or a parameter written as plain
            // text in markup and so arriving as a string, gives OnFalse.
            if (value is FittingSide
                && parameter is FittingSide sideConverterParameter
                && (FittingSide)value == sideConverterParameter)
            {
                return OnTrue;
            }
            else
            {
                return OnFalse;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
