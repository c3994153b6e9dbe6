using ProFit.OfficeSystem.PatientBase.Ui.PatientBrowser;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.OfficeSystem.PatientBase.Ui.Converters;

/// <summary>
/// Each instance sets which view modes map to true; modes not set, and unknown modes, yield false.
/// </summary>
public class ClientViewModeToBoolConverter : IValueConverter
{
    public bool OnSessions { get; set; }
    public bool OnComments { get; set; }
    public bool OnProfile { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The value must be a ClientViewMode; anything else throws on the cast.
        switch ((ClientViewMode)value)
        {
            case ClientViewMode.Sessions:
                return OnSessions;

            case ClientViewMode.Comments:
                return OnComments;

            case ClientViewMode.Profile:
                return OnProfile;
        }

        return false;
    }

    /// <summary>
    /// Maps true back to the first mode whose flag is set, checked in the order Sessions, Comments,
    /// Profile; with false, or with no flag set, the source stays unchanged.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not true)
        {
            return Binding.DoNothing;
        }

        if (OnSessions)
        {
            return ClientViewMode.Sessions;
        }

        if (OnComments)
        {
            return ClientViewMode.Comments;
        }

        if (OnProfile)
        {
            return ClientViewMode.Profile;
        }

        return Binding.DoNothing;
    }
}
