using System;
using System.Globalization;
using System.Windows.Data;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.DataBinding
{
    /// <summary>
    /// Gives the translated text of the string key passed as the converter parameter (the views hand it their
    /// accessibility automation ids); the bound value only triggers the lookup.
    /// </summary>
    public class TranslationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return parameter is string key ? UITranslator.GetString(key) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
