using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.CounselingTools.HearingLossSimulator
{
    /// <summary>
    /// One-way converter that formats the bound value with the format string given as the binding
    /// parameter.
    /// </summary>
    public class FormattingConverter : IValueConverter
    {
        #region IValueConverter Members

        // This function will find the formatting code, and apply it to the binding it's called from
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string format = parameter as string;

            // The invariant culture is always used and the culture argument is ignored. A null
            // value formats as an empty string.
            return String.Format(CultureInfo.InvariantCulture, "{0:" + format + "}", value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings using this converter must be one-way.
            throw new NotImplementedException();
        }

        #endregion
    }
}
