/*
 * Turns a numeric binding value into a Thickness that holds the value on exactly one edge, chosen
 * by the two flags.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.GlobalViews.SimulateProducts.DetailView
{
    public class MarginConverter : IValueConverter
    {
        public bool UseLeftMargin { get; set; } = true;
        public bool UseTopMargin { get; set; } = false;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double marginValue = System.Convert.ToDouble(value, CultureInfo.GetCultureInfo("en-US"));

            // UseLeftMargin wins over UseTopMargin, and the right edge is used only when both
            // flags are false; e.g. 30 with UseLeftMargin false and UseTopMargin true gives
            // Thickness(0,30,0,0).
            if (UseLeftMargin)
            {
                return new Thickness(marginValue, 0, 0, 0);
            }
            else if (UseTopMargin)
            {
                return new Thickness(0, marginValue, 0, 0);
            }
            else
            {
                return new Thickness(0, 0, marginValue, 0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; any value written back becomes null.
            return null;
        }
    }
}
