using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Turns a picture's file name or URI into the bitmap an Image shows; no name gives no picture.
    /// </summary>
    public class PicToBitmapConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not string fileName || string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            return new BitmapImage(new Uri(fileName, UriKind.RelativeOrAbsolute));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
