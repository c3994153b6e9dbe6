using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.DataBinding
{
    /// <summary>
    /// Picks a border's style: HighContrastStyle while Windows runs in high contrast (or when the bound value is true),
    /// StandardStyle otherwise.
    /// </summary>
    public class HighContrastBorderStyleSelectConverter : IValueConverter
    {
        public Style HighContrastStyle { get; set; }

        public Style StandardStyle { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool highContrast = value is bool b ? b : SystemParameters.HighContrast;
            return highContrast ? HighContrastStyle : StandardStyle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
