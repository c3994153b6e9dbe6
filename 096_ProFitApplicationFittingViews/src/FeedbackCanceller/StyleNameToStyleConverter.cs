/*
 * Converts a style name to a WPF Style: the exact string "HyperLink" selects the HyperLink style,
 * and anything else, including null, selects Normal.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.FeedbackCanceller
{
    public class StyleNameToStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!string.IsNullOrEmpty(value?.ToString()) && value.ToString() == "HyperLink")
            {
                return HyperLink;
            }

            return Normal;
        }

        /// <summary>
        /// One-way only; converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// An unset style is returned as null.
        /// </summary>
        public Style Normal { get; set; }
        public Style HyperLink { get; set; }
    }
}
