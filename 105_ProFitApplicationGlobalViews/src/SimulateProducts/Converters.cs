/*
 * Two one-way value converters pick their result from properties set on the converter instance. A
 * FilterSectionStyle becomes the bool configured for that style. A string becomes one of two
 * Visibility values, depending on whether it is null, empty or whitespace. Both throw
 * NotSupportedException from ConvertBack.
 */
using System;
using System.Windows;
using System.Windows.Data;
using ProFit.ProductSelection;

namespace ProFit.Application.GlobalViews.SimulateProducts
{
    public class SectionStyleToBoolConverter : IValueConverter
    {
        #region Properties

        public bool OnSegmentedControl { get; set; }
        public bool OnHorizontalCheckbox { get; set; }
        public bool OnVerticalCheckbox { get; set; }

        #endregion

        #region Implementation

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws for a null value or for anything that is not a FilterSectionStyle; a
            // style other than the three handled here yields false.
            var val = (FilterSectionStyle)value;
            if (val == FilterSectionStyle.SegmentedControl) return OnSegmentedControl;
            if (val == FilterSectionStyle.HorizontalCheckbox) return OnHorizontalCheckbox;
            if (val == FilterSectionStyle.VerticalCheckbox) return OnVerticalCheckbox;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    public class StringEmptyToVisibilityConverter : IValueConverter
    {
        public Visibility OnEmpty { get; set; }
        public Visibility OnNotEmpty { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value casts to a null string and counts as empty, as does all-whitespace
            // text; a non-string value makes the cast throw.
            return string.IsNullOrWhiteSpace((string) value) ? OnEmpty : OnNotEmpty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
