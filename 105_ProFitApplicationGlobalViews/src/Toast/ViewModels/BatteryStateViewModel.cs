/*
 * Exposes one wireless aid's battery reading for binding, following the aid's BatteryLevelUpdated
 * event and raising a change for every property when it fires. The constructor and
 * UpdateDiscoveryData share one subscribe step, so swapping aids moves the handler and refreshes
 * bindings at once, and Dispose removes the last handler. While a firmware update runs, level and
 * voltage read -1, the state becomes NA and the text shows the updating string.
 */
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Text;
using System.Windows.Threading;
using ProFitStringKeys = ProFitStringEnums.ProFitStringKeys;

using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Configuration;

namespace ProFit.Application.GlobalViews.Toast.ViewModels;

public class BatteryStateViewModel: PropertyChangedViewModel, IDisposable
{
    private IWirelessAidDiscoveryData _discoveredAid;
    
    public BatteryStateViewModel(IWirelessAidDiscoveryData aidDiscoveryData)
    {
        aidDiscoveryData.ThrowIfNull(nameof(aidDiscoveryData));
        UpdateDiscoveryData(aidDiscoveryData);
    }

    public void Dispose()
    {
        if (_discoveredAid != null)
        {
            _discoveredAid.BatteryLevelUpdated -= DiscoveredAid_BatteryLevelUpdated;
        }
    }

    public void UpdateDiscoveryData(IWirelessAidDiscoveryData newDiscoveredAid)
    {
        // Unsubscribe from the previous aid first, or it would keep triggering refreshes of this
        // view model after being replaced.
        if (_discoveredAid != null)
        {
            _discoveredAid.BatteryLevelUpdated -= DiscoveredAid_BatteryLevelUpdated;
        }
        _discoveredAid = newDiscoveredAid;
        _discoveredAid.BatteryLevelUpdated += DiscoveredAid_BatteryLevelUpdated;

        // Called directly so bindings refresh for the new aid without waiting for its next event.
        DiscoveredAid_BatteryLevelUpdated(this, EventArgs.Empty);
    }

    private void DiscoveredAid_BatteryLevelUpdated(object? sender, EventArgs e)
    {
        // Queued to the application dispatcher; a null property name signals that every property
        // changed.
        System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
            OnPropertyChanged(null));
    }

    public int BatteryLevel => !_discoveredAid.IsFirmwareUpdateInProgress
         ? (int)_discoveredAid.BatteryPercent
         :  -1;

    public double BatteryVoltage => !_discoveredAid.IsFirmwareUpdateInProgress
        ? _discoveredAid.BatteryVoltage
        : -1;

    public BatteryState BatteryState
        => BatteryLevel >= 0
            ? GetBatteryState(BatteryLevel)
            : Toast.BatteryState.NA;

    /// <summary>
    /// Levels above 25 are Normal and 25 or below are Low, so 26 gives Normal and 25 gives Low. The
    /// IgnoreBatteryState setting forces Normal.
    /// </summary>
    public static BatteryState GetBatteryState(int batteryLevel)
    {
        if (AppConfigSettings.GetAppSettingBool("IgnoreBatteryState") == true)
        {
            return Toast.BatteryState.Normal;
        }

        if (batteryLevel > 25)
        {
            return Toast.BatteryState.Normal;
        }

        return Toast.BatteryState.Low;
    }

    public string BatteryLevelText => !_discoveredAid.IsFirmwareUpdateInProgress
        ? $"{BatteryLevel.ToString(CultureInfo.CurrentCulture)}%"
        : UITranslator.GetString(ProFitStringKeys.AudiogramTabTitle_Updating);

    public bool ShowBatteryVoltage
        => AppConfigSettings.GetAppSettingBool("ShowWirelessBatteryVoltage") is true;
}
