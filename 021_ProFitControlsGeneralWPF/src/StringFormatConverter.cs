/*
 * Formats one or more bound values with FormatString through string.Format, for both
 * multi-bindings and single bindings. With no format string it returns the first value's ToString.
 * In the designer, DebugFormatString can stand in when FormatString is empty.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using ProFit.Resources.GlobalResources;

namespace ProFit.Controls.General.WPF
{
    public class StringFormatConverter : DependencyObject, IMultiValueConverter, IValueConverter
    {
        /// <summary>
        /// Registered with null metadata, so the default is null.
        /// </summary>
        public static DependencyProperty FormatStringProperty = DependencyProperty.Register(
            nameof(FormatString), typeof(string), typeof(StringFormatConverter), null);

        public static DependencyProperty DebugFormatStringProperty = DependencyProperty.Register(
            nameof(DebugFormatString), typeof(string), typeof(StringFormatConverter), null);

        public string FormatString
        {
            get => (string)GetValue(FormatStringProperty);
            set => SetValue(FormatStringProperty, value);
        }

        public string DebugFormatString
        {
            get => (string)GetValue(DebugFormatStringProperty);
            set => SetValue(DebugFormatStringProperty, value);
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Copies DebugFormatString into FormatString, so it stays for later calls on this
            // instance. This happens only in the designer.
            if (WpfDesignerUtilities.IsInDesignMode() && string.IsNullOrWhiteSpace(FormatString) && !string.IsNullOrWhiteSpace(DebugFormatString))
                FormatString = DebugFormatString;
            // The CurrentCulture is used, not the culture argument. Example: "{0} of {1}" with 3
            // and 5 gives "3 of 5". With no format string, a null first value throws.
            return string.IsNullOrWhiteSpace(FormatString)
                ? values[0].ToString()
                : string.Format(CultureInfo.CurrentCulture, FormatString, values);
        }

        /// <summary>
        /// A single binding is wrapped in a one-element array, so its format string may refer only
        /// to {0}.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Convert(new object[] { value }, targetType, parameter, culture);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
