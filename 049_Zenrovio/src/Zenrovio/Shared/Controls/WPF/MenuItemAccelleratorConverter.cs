using System;
using System.Globalization;
using System.Windows.Data;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// Turns a caption's access key as Windows Forms marks it ('&amp;', "&amp;&amp;" for a literal
    /// ampersand) into the menu header WPF reads ('_', with a literal underscore doubled).
    /// Other values pass unchanged; one way only.
    /// </summary>
    public class MenuItemAccelleratorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not string caption)
            {
                return value;
            }

            return caption.Replace("_", "__").Replace("&&", "\0").Replace('&', '_').Replace("\0", "&");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
