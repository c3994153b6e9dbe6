/*
 * Maps an invitation status to whichever of two values is set on the converter, for one-way
 * bindings.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using ProFit.RemoteProgramming.Enums;

namespace ProFit.Application.GlobalViews.Cloud.Converters;

public abstract class CloudPatientInvitationStatusToObjectConverter<T> : System.Windows.Data.IValueConverter
{
    public T ActiveValue { get; set; }
    public T ExpiredValue { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A value that is not a CloudPatientInvitationStatus, including null, yields null rather
        // than an exception.
        if (value is CloudPatientInvitationStatus status)
        {
            switch (status)
            {
                case CloudPatientInvitationStatus.Active:
                    return ActiveValue;
                case CloudPatientInvitationStatus.Expired:
                    return ExpiredValue;
                default:
                    // Any status other than Active or Expired throws.
                    throw new InvalidEnumArgumentException();
            }
        }

        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only one-way conversion is supported, so binding back always throws.
        throw new NotSupportedException();
    }
}
