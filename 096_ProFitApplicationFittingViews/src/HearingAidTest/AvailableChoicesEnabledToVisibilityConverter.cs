/*
 * Maps a binaural option composite view model to a Visibility for one-way WPF binding. It yields
 * the "at least one" value when the active adjustment offers an enabled choice, and the "none"
 * value otherwise.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.HearingAidTest;

public class AvailableChoicesEnabledToVisibilityConverter: IValueConverter
{
    /// <summary>
    /// Both outcomes are public settable properties, so XAML can invert them, for example to hide
    /// content while choices are enabled.
    /// </summary>
    public Visibility OnAtLeastOneOptionIsEnabled { get; set; }
    public Visibility OnNoOptionsAreEnabled { get; set; }
    public AvailableChoicesEnabledToVisibilityConverter() {
        OnAtLeastOneOptionIsEnabled = Visibility.Visible;
        OnNoOptionsAreEnabled = Visibility.Collapsed;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is BinauralOptionAdjustmentCompositeViewModel model && model.ActiveAdjustment != null) {
            return model.ActiveAdjustment.AvailableChoices.Any(c => c.IsEnabled) ? OnAtLeastOneOptionIsEnabled : OnNoOptionsAreEnabled;
        }
        // Any other bound value, or a model with no active adjustment, collapses regardless of the
        // two configured properties.
        return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
