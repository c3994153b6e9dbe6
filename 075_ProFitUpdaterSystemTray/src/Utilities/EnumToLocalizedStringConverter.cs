/*
 * A one-way WPF value converter that turns an enum value into display text. It reads the value's
 * LocalizableDescriptionAttribute through reflection and falls back to the value's name when there
 * is no description. A null value gives an empty string.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using ProFitUpdater.SystemTray.Translation;
using Reflection = System.Reflection;
using Data = System.Windows.Data;

namespace ProFitUpdater.SystemTray.Utilities
{
    /// <summary>
    /// The enum to localized string converter.
    /// </summary>
    public class EnumToLocalizedStringConverter : Data.IValueConverter
    {
        /// <summary>
        /// Converts the string.
        /// </summary>
        /// <param name="value">The value to produce the string from.</param>
        /// <param name="targetType">The Target type; this should be a string.</param>
        /// <param name="parameter">No parameters.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The localized description of the enum value.</returns>
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (value != null)
            {
                // The value's name is looked up as a public field of its type. Combined flag
                // values such as "A, B", or a non-enum whose ToString matches no field, give null
                // and end in the empty string below.
                var fi = value.GetType().GetField(value.ToString());
                if (fi != null)
                {
                    var attributes = (LocalizableDescriptionAttribute[])fi.GetCustomAttributes(
                        typeof(LocalizableDescriptionAttribute), false);

                    // Only the first matching attribute is used. When it is missing or has an
                    // empty description, the enum name from ToString is shown instead.
                    if (attributes.Length == 0 ||
                        string.IsNullOrEmpty(attributes[0].Description))
                    {
                        return value.ToString();
                    }

                    return attributes[0].Description;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Converts back.
        /// </summary>
        /// <param name="value">The value to converter back</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">No Parameters.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Always throws NotImplementedException.</returns>
        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Always throws, so the converter can only be used in bindings that never write back
            // to the source.
            throw new NotImplementedException();
        }
    }
}
