/*
 * One-way converter that turns a TimeSpan into text using the Format property under the invariant
 * culture. A zero duration is shown as the translated AutoSaveNeverText instead.
 */
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.GlobalViews.Dialogs
{
    public class TimespanToStringConverter : IValueConverter
    {
        public string Format { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TimeSpan timeSpan)
            {
                if (timeSpan == TimeSpan.Zero)
                {
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AutoSaveNeverText);
                }
                // A null Format gives the constant "c" form, such as 01:30:00; an invalid custom
                // format throws FormatException.
                return timeSpan.ToString(Format, CultureInfo.InvariantCulture);
            }

            // Values that are not a TimeSpan fall back to their own ToString.
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding must be one-way, because converting back always throws.
            throw new NotSupportedException();
        }

        #endregion IValueConverter Members
    }
}
