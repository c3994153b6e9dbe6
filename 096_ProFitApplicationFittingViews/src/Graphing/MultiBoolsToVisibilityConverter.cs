/*
 * Reduces a set of bound booleans to Visibility.Visible or Visibility.Hidden. VisibleOn picks
 * which value shows the element, and MustBeAll picks whether every value or just one must hold it.
 * No values, or any value that isn't a bool, gives Hidden.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.Graphing
{
    public class MultiBoolsToVisibilityConverter : IMultiValueConverter
    {
        public bool VisibleOn { get; set; }
        public bool MustBeAll { get; set; }
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.GetLength(0) < 1)
            {
                return Visibility.Hidden;
            }
            bool anyFalse = false;
            bool anyTrue = false;
            foreach (object bValue in values)
            {
                if (bValue is bool)
                {
                    if ((bool)bValue)
                    {
                        anyTrue = true;
                    }
                    else
                    {
                        anyFalse = true;
                    }
                }
                else
                {
                    // One non-bool, such as an unset binding value, hides the element whatever the
                    // other values are.
                    return Visibility.Hidden;
                }
            }
            // Example with values true and false and VisibleOn true: with MustBeAll the result is
            // Hidden, since a false is present; without it, one true is enough for Visible.
            if (MustBeAll)
            {
                return
                    ((VisibleOn && anyTrue && !anyFalse) || (!VisibleOn && anyFalse && !anyTrue)) ?
                    Visibility.Visible : Visibility.Hidden;
            }
            else
            {
                return
                    ((VisibleOn && anyTrue) || (!VisibleOn && anyFalse)) ?
                    Visibility.Visible : Visibility.Hidden;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
