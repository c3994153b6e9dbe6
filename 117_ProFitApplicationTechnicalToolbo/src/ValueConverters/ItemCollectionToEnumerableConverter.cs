using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ProFit.Application.TechnicalToolbox.ValueConverters
{
    /// <summary>
    /// Gives the items of a collection (a view's ItemCollection, for example its selected items) that are of type T; the
    /// converter is one-way, and anything that is not a collection gives no items.
    /// </summary>
    public class ItemCollectionToEnumerableConverter<T> : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as IEnumerable)?.OfType<T>().ToList() ?? Enumerable.Empty<T>();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
