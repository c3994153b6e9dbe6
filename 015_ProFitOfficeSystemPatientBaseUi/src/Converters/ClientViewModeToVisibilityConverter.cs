/*
 * Maps a ClientViewMode to the Visibility set for that mode on this converter, so one instance can
 * show an element only in chosen modes. The mapping runs one way only, as ConvertBack throws.
 */
using ProFit.OfficeSystem.PatientBase.Ui.PatientBrowser;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.OfficeSystem.PatientBase.Ui.Converters;

public class ClientViewModeToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// All three default to Collapsed, so setting only OnProfile to Visible shows the element in
    /// the Profile mode alone.
    /// </summary>
    public Visibility OnSessions { get; set; } = Visibility.Collapsed;
    public Visibility OnComments { get; set; } = Visibility.Collapsed;
    public Visibility OnProfile { get; set; } = Visibility.Collapsed;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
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

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
