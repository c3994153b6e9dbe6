/*
 * Runs one hearing-aid side's view during a device update: it turns the long-running process state
 * into status text and records update start and completion for data tracking. It also times how
 * long an expected silent reconnect takes. The constructor reads the marketed configuration and a
 * progress-percentage setting once. OnStarted launches start tracking without waiting for it and
 * then calls the base. While a silent reconnect runs, connection changes are held back from the
 * base and timed, and the measured seconds go into the completion record in OnCompleted.
 * Subclasses supply the update type and the description lines, and may override the target
 * version, profile and tier.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Shell;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.LongRunningProcess;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.DataTracking;
using ProFit.DataTracking.DataTrackingObjects;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.DeviceUpdate;

public abstract class DeviceUpdateSideInfoViewModel : LongRunningProcessSideInfoViewModel
{
    /// <summary>
    /// Set while a disconnect is known to come from a silent reconnect, and cleared by whichever
    /// handler first sees that reconnect end.
    /// </summary>
    private bool _expectedDisconnect;
    private DateTime _expectedDisconnectStartTime;
    /// <summary>
    /// Whole seconds the last expected reconnect took; it stays 0 until one finishes and is passed
    /// to completion tracking.
    /// </summary>
    private int _reconnectDuration;

    protected abstract string DataTrackingUpdateType { get; }
    public abstract IEnumerable<StyledText> DescriptionLines { get; }


    /// <summary>
    /// The configuration is null when the instrument has no marketed controller; a missing or
    /// unreadable app setting leaves ShowProgressPercentage false.
    /// </summary>
    [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
    protected DeviceUpdateSideInfoViewModel(IFittingInstrument instrument, IFittingViewModelContext context, IBeginInvoke beginInvoke, TaskbarItemInfo taskBarItemInfo)
        : base(instrument, context, beginInvoke, taskBarItemInfo)
    {
        MarketedHearingAidConfiguration = instrument.MarketedHearingAidController != null
            ? NGDataUtils.GetMarketedConfiguration(instrument.MarketedHearingAidController.MarketedHearingAidConfigurationKey)
            : null;
        ShowProgressPercentage = AppConfigSettings.GetAppSettingBool("ShowProgressPercentageInDeviceUpdate") ?? false;
    }

    internal IMarketedHearingAidConfiguration? MarketedHearingAidConfiguration { get; }
    public string? SerialNumber => Instrument.SerialNumber;
    public bool IsDemoUnit => Instrument.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>()?
        .IsDemoUnit ?? false;
    public bool IsScifAllowed => Instrument.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>()?
        .IsScifAllowed ?? false;

    /// <summary>
    /// Unless overridden, the tracked targets are the device's current version, profile and tier,
    /// so From and To match in the start record.
    /// </summary>
    protected virtual string? DataTrackingTargetFirmwareVersion => Instrument.FirmwareVersion?.ToString();
    protected virtual string? DataTrackingTargetProductProfile => MarketedHearingAidConfiguration!.ProductProfile;
    protected virtual string? DataTrackingTargetTier => MarketedHearingAidConfiguration!.Tier.Name;

    /// <summary>
    /// Both failure states share one message, running and cancelled show nothing, and any other
    /// state falls through to the base text.
    /// </summary>
    protected override string GetStatusText()
    {
        switch (State)
        {
            case LongRunningProcessState.Failed:
            case LongRunningProcessState.FailedAbortedDuringRecovery:
                return UITranslator.GetString(ProFitStringKeys.FirmwareUpdateStatusTextFailed);
            case LongRunningProcessState.Complete:
                return UITranslator.GetString(ProFitStringKeys.FirmwareUpdateStatusTextComplete);
            case LongRunningProcessState.CommunicationsLost:
                return UITranslator.GetString(ProFitStringKeys.FirmwareUpdateStatusTextCommunicationsLost);
            // The strings hold no text for a running or a cancelled update
            case LongRunningProcessState.Running:
            case LongRunningProcessState.Cancelled:
                return string.Empty;
            default:
                return base.GetStatusText();
        }
    }

    public bool ShowProgressPercentage { get; }

    protected override void OnStarted()
    {
        // The task is discarded so the battery read never delays the start; base.OnStarted
        // therefore runs before tracking has finished.
        _ = DataTrackFirmwareUpdateStartAsync();
        base.OnStarted();
    }

    private async Task DataTrackFirmwareUpdateStartAsync()
    {
        // Stays 0 when the device is not rechargeable, the read reports failure or anything
        // throws, so the start record always carries a level.
        int dataTrackingBatteryLevel = 0;
        try
        {
            // capture battery level in case of failure (none stored on device due to failure)
            if (MarketedHearingAidConfiguration.IsRechargeable)
            {
                // The read goes through the shared task runner for this side; Result is only used
                // when the runner reports success.
                var taskReadBatteryStatus = new TaskReadBatteryLevel(Side);
                var success = await Instrument.CommServices.CommunicationsManager.TaskRunner.ExecuteTaskAsync(taskReadBatteryStatus);
                if (success)
                {
                    dataTrackingBatteryLevel = taskReadBatteryStatus.Result; 
                    BasicLogManager.GetLogger(FirmwareUpdateFactory.FirmwareUpdateLoggingCategory).Info(FormattableString.Invariant($"Battery level at DFU start = {dataTrackingBatteryLevel}%"));
                }
            }
        }
        catch (Exception)
        {
            // fail silently
        }
        // Current firmware, profile, tier and catalog id are recorded as From and the virtual
        // targets as To; any side other than Right is recorded as "Left".
        TrackData.TrackDfuStarted(new FFU
                                  {
                                      Type = DataTrackingUpdateType,
                                      Side = Side == Side.Right ? "Right" : "Left",
                                      SerialNumber = SerialNumber,
                                      StyleID = (int)MarketedHearingAidConfiguration.Style,
                                      IsDemoUnit = IsDemoUnit,
                                      FromVersion = Instrument.FirmwareVersion?.ToString(),
                                      FromProductProfile = MarketedHearingAidConfiguration.ProductProfile,
                                      FromTier = MarketedHearingAidConfiguration.Tier.Name,
                                      ToVersion = DataTrackingTargetFirmwareVersion,
                                      ToProductProfile = DataTrackingTargetProductProfile,
                                      ToTier = DataTrackingTargetTier,
                                      FromCatalogId = MarketedHearingAidConfiguration.CatalogId.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                      ProgrammerUsed = Instrument.CommServices.CommunicationsManager.ProgrammerModel.ProgrammerInformation.InvariantName,
                                      BatteryLevel = dataTrackingBatteryLevel
                                  });
    }

    protected override void OnCompleted()
    {
        var side = Side == Side.Right ? "Right" : "Left";
        // Success is reported only for CompletedSuccessfully; the reconnect duration is 0 if no
        // expected reconnect finished during the update.
        TrackData.TrackDfuComplete(State == LongRunningProcessState.CompletedSuccessfully, side, Duration, _reconnectDuration);
        base.OnCompleted();
    }

    /// <summary>
    /// A change seen while a silent reconnect runs starts the timer and subscribes to plan changes.
    /// The next change after that ends the timing and unsubscribes. Both paths return early, so the
    /// base never treats these changes as a lost connection. Senders that are not fitting
    /// instruments go straight to the base.
    /// </summary>
    protected override void HandleInstrumentConnectionStatusChanged(object? sender, InstrumentConnectionStatusEventArgs e)
    {
        if (sender is IFittingInstrument fittingInstrument)
        {
            var reconnectionPlanManager = fittingInstrument.CommServices.CommunicationsManager.GetDeviceModel(fittingInstrument.Side).GetDeviceModelComponent<IReconnectionPlanManager>();
            if (reconnectionPlanManager.IsPerformingSilentReconnect)
            {
                _expectedDisconnect = true;
                _expectedDisconnectStartTime = DateTime.Now;
                reconnectionPlanManager.ReconnectionPlanChanged += ReconnectionPlanManager_ReconnectionPlanChanged;
                return;
            }
            if (_expectedDisconnect)
            {
                _expectedDisconnect = false;
                // Example: a start at 10:00:00 and a call at 10:00:12.6 give TotalSeconds 12.6,
                // which Convert.ToInt32 rounds to 13; exact halves round to the even number.
                _reconnectDuration = Convert.ToInt32(DateTime.Now.Subtract(_expectedDisconnectStartTime).TotalSeconds);
                reconnectionPlanManager.ReconnectionPlanChanged -= ReconnectionPlanManager_ReconnectionPlanChanged;
                return;
            }
        }
        base.HandleInstrumentConnectionStatusChanged(sender, e);
    }

    /// <summary>
    /// Closes the expected disconnect when the plan manager reports that the silent reconnect is
    /// over. Because the status handler kept these changes from the base, the disconnected flag is
    /// set here if the device is still not connected. The sender is read both as device model and
    /// as plan manager, so it must implement both.
    /// </summary>
    private void ReconnectionPlanManager_ReconnectionPlanChanged(object? sender, EventArgs e)
    {
        var deviceModel = sender as IDeviceModel;
        var reconnectionPlanManager = sender as IReconnectionPlanManager;
        // The flag check makes this a no-op once the status handler has already closed the
        // reconnect.
        if (_expectedDisconnect && !reconnectionPlanManager!.IsPerformingSilentReconnect)
        {
            _expectedDisconnect = false;
            _reconnectDuration = Convert.ToInt32(DateTime.Now.Subtract(_expectedDisconnectStartTime).TotalSeconds);
            if (deviceModel!.InstrumentConnectionStatusProvider.InstrumentConnectionStatus != InstrumentConnectionStatus.Connected)
            {
                IsDisconnected = true;
            }
            reconnectionPlanManager.ReconnectionPlanChanged -= ReconnectionPlanManager_ReconnectionPlanChanged;
        }
    }
}
