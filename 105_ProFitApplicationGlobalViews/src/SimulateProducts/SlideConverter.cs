/*
 * Multi-binding converter that produces the horizontal offset used to slide between pages. Its
 * inputs are a box width, two counts and a displayed fraction. It interpolates linearly from the
 * offset for the next count toward the offset for the current count, so a fraction of 0 yields
 * start and a fraction of 1 yields -width × current count.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.GlobalViews.SimulateProducts
{
    public class SlideConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue ||
                values[2] == DependencyProperty.UnsetValue || values[3] == DependencyProperty.UnsetValue)
            {
                // Returns 0 while any of the four bindings is still unresolved.
                return 0d;
            }

            // Both counts are taken modulo MaxNumberOfPagesAllowed, and the margin is subtracted
            // from the width.
            var activeProductBox = (double)values[0] - ProductGridControlViewModel.ProductGridMarginValue;
            var nextPageProductCount = (int)values[1] % ProductGridControlViewModel.MaxNumberOfPagesAllowed;
            var currentPageProductCount = (int)values[2] % ProductGridControlViewModel.MaxNumberOfPagesAllowed;
            var displayedPercentage = (double)values[3];

            // Worked example: width after margin 200, next count 2, current count 1 and fraction
            // 0.5. Then start = -400, end = -200 - (-400) = 200, and the result is -400 + 100 =
            // -300.
            var start = activeProductBox * nextPageProductCount * -1;
            var end = (activeProductBox * currentPageProductCount * -1) - start;
            var offsetChange = (start + (end * displayedPercentage));

            return offsetChange;
        }

        /// <summary>
        /// The binding is one-way only.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
