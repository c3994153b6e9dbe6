using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// A display text as a name a grid row or an automation label can carry: the text's letters, digits and underscores, in
    /// order; anything else (spaces, punctuation) is left out.
    /// </summary>
    public class StringToGridFriendlyNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string text ? new string(text.Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray()) : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
