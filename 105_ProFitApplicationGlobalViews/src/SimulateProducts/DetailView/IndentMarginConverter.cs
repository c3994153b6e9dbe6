/*
 * Turns a numeric binding value into a Thickness with a fixed top of 8, putting the value in the
 * left margin or, when UseLeftMargin is false, in the right margin.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.GlobalViews.SimulateProducts.DetailView
{
    public class IndentMarginConverter : IValueConverter
    {
	    public bool UseLeftMargin { get; set; } = true;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A fixed en-US culture makes a string such as "12.5" parse the same under any UI
            // culture.
            double marginValue = System.Convert.ToDouble(value, CultureInfo.GetCultureInfo("en-US"));

            if (UseLeftMargin)
            {
                return new Thickness(marginValue, 8, 0, 0);
            }
            else
            {
                return new Thickness(0, 8, marginValue, 0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; any value written back becomes null.
            return null;
        }
    }
}
