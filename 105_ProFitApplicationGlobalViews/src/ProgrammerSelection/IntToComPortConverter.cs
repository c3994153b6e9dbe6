using System;
using System.Globalization;
using System.Windows.Data;
using ProFit.Framework.Components;
using static ProFitStringEnums.ProFitStringKeys;

namespace ProFit.Application.GlobalViews.ProgrammerSelection
{
    /// <summary>
    /// Converts the port identification of the remote programmer into its display text.
    /// Any other port identification is passed through unchanged.
    /// </summary>
    public class IntToComPortConverter : IValueConverter
    {
        /// <summary>
        /// Port value that marks the remote programmer. The comparison uses object equality, so
        /// only a string "255" matches, not the integer 255.
        /// </summary>
        const string RemoteCommand = "255";

        /// <summary>
        /// Converts a com port id into a string.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other value, including null, is returned unchanged for display.
            if (Equals(value, RemoteCommand))
            {
                return UITranslator.GetString(ProgrammerSelectionControl_RemoteProgramming);
            }

            return value;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way converter: the displayed text is never turned back into a port.
            throw new NotSupportedException();
        }
    }
}
