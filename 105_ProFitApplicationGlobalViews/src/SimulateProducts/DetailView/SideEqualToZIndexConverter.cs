/*
 * Converts a FittingSide to a Z-index: -1 for Binaural and 1 for every other side.
 */
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.GlobalViews.SimulateProducts.DetailView
{
    public class SideEqualToZIndexConverter : IValueConverter
    {
        public SideEqualToZIndexConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast requires a boxed FittingSide; the negative value places the
            // element beneath siblings that keep the default Z-index of 0.
            return (FittingSide)value == FittingSide.Binaural // => primary on both
                ? -1
                : 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
