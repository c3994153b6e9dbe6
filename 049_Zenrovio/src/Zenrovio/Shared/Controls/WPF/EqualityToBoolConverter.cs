using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// True when all the bound values are equal: by Equals when UseObjectEquals is set, else by
    /// reference. No values, or one, count as equal.
    /// </summary>
    public class EqualityToBoolConverter : IMultiValueConverter
    {
        public bool UseObjectEquals { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2)
            {
                return true;
            }

            return values.Skip(1).All(v => UseObjectEquals ? Equals(values[0], v) : ReferenceEquals(values[0], v));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
