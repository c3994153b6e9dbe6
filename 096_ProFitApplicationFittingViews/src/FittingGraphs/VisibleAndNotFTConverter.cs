using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// The visibility of a high-frequency real-time band: values[0] is the band's own visibility flag, values[1]
    /// whether frequency translation is enabled. With frequency translation disabled the band is hidden, whatever
    /// its flag (as the real-time elements describe it).
    /// </summary>
    public class VisibleAndNotFTConverter : IMultiValueConverter
    {
        public object Convert( object[] values, Type targetType, object parameter,
                              CultureInfo culture )
        {
            bool visible = values.Length > 0 && values[0] is bool v && v;
            bool frequencyTranslationEnabled = values.Length > 1 && values[1] is bool ft && ft;
            return visible && frequencyTranslationEnabled ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack( object value, Type[] targetTypes, object parameter,
                                    CultureInfo culture )
        {
            throw new NotImplementedException();
        }
    }
}
