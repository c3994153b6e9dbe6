/*
 * Prefixes a label with "* " when the bound flag is true, marking values as in situ.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.GlobalViews.Dialogs
{
    public class InSituLabelConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a bool; a null or non-bool value makes this cast throw.
            bool inSitu = (bool)value;
            string label = (string)parameter;

            // With true and "AC" the result is "* AC"; with false it stays "AC".
            return inSitu ? "* " + label : label; 
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
