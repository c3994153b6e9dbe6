using System;
using System.Globalization;
using System.Windows.Data;

using ProFit.Framework.Components;


namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Value converter helper class to convert a FittingSide into the string
    /// to use to represent that side in an image url
    /// </summary>
    public class SideToDirectionalOmniImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // WARNING: The value returned should match the class name used in
            //          the urls from the FeedbackCanceller control
            string sideString = ((FittingSide)value).ToString();

            // The binding must pass a string ConverterParameter; a null parameter just drops the
            // prefix.
            string path = (string)parameter;
            // With parameter "Directional" and side Left this gives
            // ".../FeedbackCanceller/Images/DirectionalLeft24x24.png"; renaming a FittingSide
            // member or an image file breaks the lookup.
            string urlString = string.Format(CultureInfo.InvariantCulture, "pack://application:,,,/ProFit.App;component/FeedbackCanceller/Images/{0}{1}24x24.png", path, sideString);
            return new Uri(urlString, UriKind.Absolute);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
