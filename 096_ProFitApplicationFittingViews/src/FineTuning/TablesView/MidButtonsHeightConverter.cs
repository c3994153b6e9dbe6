/*
 * Turns two bound flags into a star row height for WPF: 1* when the first is true and the second
 * false, otherwise 0*.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
    // ReSharper disable once UnusedType.Global
    public class MidButtonsHeightConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // At least two values are needed; a non-bool, such as an unset binding value,
            // collapses the row to 0*.
            if (values[0] is bool && values[1] is bool)
            {
                int maxHeight = ((bool)values[0] && !(bool)values[1]) ? 1 : 0;

                return new GridLength(maxHeight, GridUnitType.Star);
            }
            else return new GridLength(0, GridUnitType.Star);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
