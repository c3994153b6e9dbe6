/*
 * Binds a boolean, such as a toggle, to the UserSource named by the converter parameter, giving
 * true when the value equals it.
 */
using ProFit.OfficeSystem.PatientBase.Data.Common;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.OfficeSystem.PatientBase.Ui.Converters;

public class UserSourceToBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (UserSource)value == (UserSource)parameter;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Unchecking flips to the other source: parameter User1 with false gives User2, and the
        // reverse. Otherwise the parameter is returned.
        if ((bool)value == false && (UserSource)parameter == UserSource.User1)
            return UserSource.User2;
        if ((bool)value == false && (UserSource)parameter == UserSource.User2)
            return UserSource.User1;
        return (UserSource)parameter;
    }
}
