using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.UserControls;

/// <summary>
/// Combines five bound flags into the tinnitus stimulus alert's visibility.
/// </summary>
public class TinnitusStimulusAlertVisibilityConverter : IMultiValueConverter
{
    /// <summary>
    /// Determine whether or not the Tinnitus Stimulus should be visible.
    /// It is visible only when no file is selected and either the device has alert capabilities,
    /// or it has the tinnitus capability together with a tinnitus stimulus and a memory change.
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Expects at least five values in this order: file selected, alert capabilities, tinnitus
        // capability, tinnitus stimulus, memory change. Any non-bool value counts as false.
        var hasFileSelected = values[0] is bool hasFileSelectedValue ? hasFileSelectedValue : false;
        var hasAlertCapabilities = values[1] is bool hasAlertCapabilitiesValue ? hasAlertCapabilitiesValue : false;
        var hasTinnitusCapability = values[2] is bool hasTinnitusCapabilityValue ? hasTinnitusCapabilityValue : false;
        var hasTinnitusStimulus = values[3] is bool hasTinnitusStimulusValue ? hasTinnitusStimulusValue : false;
        var hasMemoryChange = values[4] is bool hasMemoryChangeValue ? hasMemoryChangeValue : false;

        // && binds tighter than ||, so all three tinnitus flags together form a single
        // alternative. For example, no file, no alert and all three true gives Visible. A selected
        // file always gives Collapsed.
        if (!hasFileSelected && (hasAlertCapabilities || hasTinnitusCapability && hasTinnitusStimulus && hasMemoryChange))
        {
            return Visibility.Visible;
        }

        return Visibility.Collapsed;
    }

    /// <summary>
    /// One-way only.
    /// </summary>
    public object[] ConvertBack(object value, Type[]? targetTypes, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
