/*
 * Multi-binding converter that returns true only when the first value is non-null and the second
 * is a boxed bool true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.GlobalViews.Dialogs
{
    public class CurrentPositionSliderConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null first value gives false without looking at the second value.
            if (values[0] == null)
                return false;

            bool showLoopOptions = default;

            var item1 = values[1];
            int isItem1Bool;

            if (item1 is bool)
            {
                showLoopOptions = (bool)item1;
                isItem1Bool = 1;
            }
            else { 
                isItem1Bool = 0;
            }
            
            // The AND needs both flags set. With {x, true} both are 1, giving true. With {x,
            // "true"} the second value is not a bool, so the result is false.
            return ((isItem1Bool & (showLoopOptions ? 1 : 0)) != 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
