/*
 * Maps the number of visible memory environments to a maximum width for the memory bar.
 */
using System;
using System.Windows.Data;
using ProFit.Application.FittingViews.Memories;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    public class MemoryEnvironmentViewModelsToMaxWidthConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var width = 0;
            if (value != null && value is System.Collections.ObjectModel.ObservableCollection<MemoryEnvironmentViewModel>) {
                foreach (MemoryEnvironmentViewModel item in value as System.Collections.ObjectModel.ObservableCollection<MemoryEnvironmentViewModel>) {
                    // Only visible items count; five items with three visible give 3.
                    if (item.IsVisible) {
                        width++;
                    }
                }
            }
            // Counts of 4, 2 and 1 map to 850, 443 and 240. Every other count falls through to
            // 1050, including 0, 3, or a value that is not such a collection.
            if (width == 4) {
                return 850d;
            }
            else if (width == 2) {
                return 443d;
            }
            else if (width == 1) {
                return 240d;
            }
            return 1050d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
