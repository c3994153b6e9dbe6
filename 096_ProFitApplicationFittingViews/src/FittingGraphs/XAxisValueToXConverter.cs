using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ProFit.Application.FittingViews.Graphing;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Turns an x axis value (a grid line's frequency) into its x pixel on the axis of the graph control that holds the
    /// element given as the converter parameter; 0 outside a graph control.
    /// </summary>
    public class XAxisValueToXConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not double x)
            {
                return 0d;
            }

            return GraphControl.FindOuterGraphControl(parameter as DependencyObject)?.XAxis?.ToPix(x) ?? 0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
