/*
 * Picks OnTrue or OnFalse by whether the bound side includes the parameter side, which is a
 * containment test, not strict equality.
 */
using System;
using System.Windows;
using System.Windows.Data;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    public class SideMatchingVisibilityConverter : IValueConverter
    {
        private Visibility _OnTrue;
        private Visibility _OnFalse = Visibility.Hidden;

        public SideMatchingVisibilityConverter()
        {
        }

        public Visibility OnTrue { get => _OnTrue; set => _OnTrue = value; }

        public virtual Visibility OnFalse { get => _OnFalse; set => _OnFalse = value; }

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing casts: a null, a Side or a string for either input throws, unlike the
            // pattern checks in the intersect converters.
            FittingSide side1 = (FittingSide)value;
            FittingSide side2 = (FittingSide)parameter;
            // The bound value is the including side and the parameter is the side tested.
            return side1.IsSideIncluded(side2) ? OnTrue : OnFalse;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
