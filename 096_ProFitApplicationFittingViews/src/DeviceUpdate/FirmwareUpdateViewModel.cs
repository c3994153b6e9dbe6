/*
 * Drives the firmware update screen. Per-side view models decide whether a side takes part, build
 * description lines that compare current and target versions, and choose failure text for devices
 * stuck in boot mode. The screen model builds both sides around one shared upgrade provider. It
 * starts the update for the included sides and hands back the provider's downloader as the runner.
 * It also estimates a time range from the programmer type and whether every update image is
 * already on the devices.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows.Shell;
using PRINOZO.App.HearingAid.Services;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate;
using PRINOZO.FCP.Programmers;
using PRINOZO.Fitting.Services.DeviceFirmwareUpdate;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.LongRunningProcess;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Controls.WPF;
using ProFitResources = ProFitStringEnums.ProFitStringKeys;

namespace ProFit.Application.FittingViews.DeviceUpdate;

public class FirmwareUpdateSideInfoViewModel : DeviceUpdateSideInfoViewModel
{
    /// <summary>
    /// Computed once in the constructor and not refreshed, so a side with no update at construction
    /// stays excluded.
    /// </summary>
    private bool _isUpdateAvailable;

    protected IFirmwareUpgradeProvider FirmwareUpgradeProvider { get; }

    protected IProductUpdatePath? UpdateInfo { get; set; }

    public override bool IsSideIncluded => base.IsSideIncluded && _isUpdateAvailable;

    public FirmwareUpdateSideInfoViewModel(IFittingInstrument instrument, IFittingViewModelContext context, IBeginInvoke beginInvoke, TaskbarItemInfo taskBarItemInfo,
                                           IFirmwareUpgradeProvider firmwareUpgradeProvider)
        : base(instrument, context, beginInvoke, taskBarItemInfo)
    {
        FirmwareUpgradeProvider = firmwareUpgradeProvider;
        _isUpdateAvailable = FirmwareUpgradeProvider.IsFirmwareUpdateAvailable(Side.ToFittingSide());
        UpdateInfo = FirmwareUpgradeProvider.GetUpgradeInfo(Side);
    }

    /// <summary>
    /// Any update type other than ProductAndFirmware is tracked as a firmware-only upgrade.
    /// </summary>
    protected override string DataTrackingUpdateType => UpdateInfo.Type != UpdateTypes.ProductAndFirmware ? "FirmwareUpgrade" : "FirmwareProductUpgrade";
    protected override string? DataTrackingTargetFirmwareVersion => UpdateInfo.TargetMarketedVersion.Version.ToString();
    /// <summary>
    /// "Unknown" is recorded when the target version carries no marketed configuration.
    /// </summary>
    protected override string? DataTrackingTargetProductProfile => UpdateInfo.TargetMarketedVersion.MarketedHearingAidConfiguration?.ProductProfile ?? "Unknown";
    protected override string? DataTrackingTargetTier => UpdateInfo.TargetMarketedVersion.MarketedHearingAidConfiguration?.Tier.Name ?? "Unknown";


    public override IEnumerable<StyledText> DescriptionLines
    {
        get
        {
            var lines = new List<StyledText>();
            // An unsupported side gets an empty list, not gray lines.
            if (IsSideSupported == false)
            {
                return lines;
            }

            var currentFirmwareVersion = GetCurrentFirmwareVersionString();

            if (IsSideIncluded == true)
            {
                var newFirmwareVersion = UpdateInfo?.TargetMarketedVersion.Version.GetDisplayString(true);
                // Simplified strings that agree in their first three dot parts, such as "4.1.0"
                // and "4.1.0", would look identical, so the full display strings are used for both
                // instead.
                if (AreFirstThreeDigitsTheSame(currentFirmwareVersion, newFirmwareVersion!))
                {
                    currentFirmwareVersion = GetCurrentFirmwareVersionString(false);
                    newFirmwareVersion = UpdateInfo?.TargetMarketedVersion.Version.GetDisplayString(false);
                }

                lines.Add(FontStyle.Normal, String.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitResources.FirmwareUpdateViewModelLine1), SerialNumber));
                lines.Add(FontStyle.Normal, ProFitResources.FirmwareUpdateViewModelLine2, currentFirmwareVersion);
                lines.Add(FontStyle.Bold, ProFitResources.FirmwareUpdateViewModelLine3, newFirmwareVersion);
            }
            else
            {
                // Excluded sides are shown in gray, with an unavailable notice in place of the
                // target version.
                lines.Add(FontStyle.Gray, String.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitResources.FirmwareUpdateViewModelLine1), SerialNumber));
                lines.Add(FontStyle.Gray, ProFitResources.FirmwareUpdateViewModelLine2, currentFirmwareVersion);
                lines.Add(FontStyle.BoldGray, UITranslator.GetString(ProFitResources.FirmwareUpdateViewModelUnavailableBold));
            }

            return lines;

        }
    }

    /// <summary>
    /// Prefers the source version from the update info, then the instrument's own version, then an
    /// empty string.
    /// </summary>
    protected string GetCurrentFirmwareVersionString(bool simplified = true)
    {
        var fiFirmwareVersion = simplified ? Instrument?.FirmwareVersion?.GetDisplayString(true) : Instrument?.FirmwareVersion?.GetDisplayString(false);
        var upgradeInfoFirmwareVersion = UpdateInfo?.SourceMarketedVersion.Version.GetDisplayString(simplified);
        return upgradeInfoFirmwareVersion ?? fiFirmwareVersion ?? string.Empty;
    }

    /// <summary>
    /// Splits on '.', takes up to three parts and compares them in order; strings with fewer parts
    /// compare as they are, so "2.1" and "2.1.0" give [2,1] and [2,1,0], which differ.
    /// </summary>
    private bool AreFirstThreeDigitsTheSame(string currentFirmwareVersion, string newFirmwareVersion)
    {
        const int digitCount = 3;
        var separator = new[] { '.' };

        var currentVersionDigits = currentFirmwareVersion.Split(separator).Take(digitCount);
        var newVersionDigits = newFirmwareVersion.Split(separator).Take(digitCount);
        return currentVersionDigits.SequenceEqual(newVersionDigits);
    }

    /// <summary>
    /// Applies only when the downloader is a DeviceUpdateRunner and this side failed. A stuck side
    /// gets the boot-mode text, and a plain failure gets the generic text. In the binaural branch
    /// the state can only be FailedAbortedDuringRecovery, so the dependent multi-ear text is
    /// returned. All other cases use the base text.
    /// </summary>
    protected override string GetStatusText()
    {
        if (FirmwareUpgradeProvider.FirmwareDownloader is DeviceUpdateRunner firmwareUpdateRunner
            && (State == LongRunningProcessState.Failed || State == LongRunningProcessState.FailedAbortedDuringRecovery))
        {
            if (firmwareUpdateRunner.SidesWithStuckBit.IsSideIncluded(Side))
            {
                return UITranslator.GetString(ProFitResources.FailedStuckInBootModeBootUntilFixed);
            }

            else if (State == LongRunningProcessState.Failed)
            {
                return UITranslator.GetString(ProFitResources.FailedBootUntilFixed);
            }
            else if (firmwareUpdateRunner.ActivatedSides == FittingSide.Binaural)
            {
                // if this side is not the stuck one, but we are in recovery mode it means the other stuck ear has STILL not been fixed.

                var otherSide = Side.GetOtherSide();
                if (firmwareUpdateRunner.SidesWithStuckBit.IsSideIncluded(otherSide) || State == LongRunningProcessState.FailedAbortedDuringRecovery)
                {
                    return UITranslator.GetString(ProFitResources.FailedDependentMultiEarBootUntilFixed);
                }
            }
            else
            {
                return UITranslator.GetString(ProFitResources.FailedBootUntilFixed);
            }
        }
        return base.GetStatusText();
    }


}

/// <summary>
/// Hosts both side view models and runs one firmware update across the sides the user included.
/// </summary>
public class FirmwareUpdateViewModel : LongRunningProcessViewModel<FirmwareUpdateSideInfoViewModel>
{
    public override string Caption => UITranslator.GetString(ProFitResources.PairingScreenFirmwareUpdateButton);

    private IFirmwareUpgradeProvider FirmwareUpgradeProvider { get; }

    public FirmwareUpdateViewModel(IFittingViewModelContext context, ICanAccessTaskbar canAccessTaskbar, IBeginInvoke beginInvoke, IFirmwareUpgradeProvider firmwareUpgradeProvider, TaskbarItemInfo taskBarItemInfo)
        : base(context, canAccessTaskbar, beginInvoke, taskBarItemInfo)
    {
        FirmwareUpgradeProvider = firmwareUpgradeProvider;
        // Both sides share the provider; each one checks update availability for its own side.
        SideInfo.Left = new FirmwareUpdateSideInfoViewModel(LeftFI, context, beginInvoke, taskBarItemInfo, firmwareUpgradeProvider);
        SideInfo.Right = new FirmwareUpdateSideInfoViewModel(RightFI, context, beginInvoke, taskBarItemInfo, firmwareUpgradeProvider);
    }

    protected override ILongRunningProcessRunner StartProcess()
    {
        // The update is started for the current SideIncluded value; the returned downloader is the
        // runner the base process follows.
        FirmwareUpgradeProvider.BeginFirmwareUpdate(SideIncluded);
        return FirmwareUpgradeProvider.FirmwareDownloader;
    }

    public string TimeEstimateText
    {
        get
        {
            GetEstimatedTime(out var startTime, out var endTime);
            return string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitResources.TimeEstimate), startTime, endTime);
        }
    }

    public bool ShowCheckPairingReminder
    {
        get
        {
            // Uses the left configuration when present, otherwise the right; it is false when
            // neither exists or the flag is missing.
            var mha = LeftSideInfo?.MarketedHearingAidConfiguration ?? RightSideInfo?.MarketedHearingAidConfiguration;
            return mha?.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.FccIDICReference) == true;
        }
    }

    /// <summary>
    /// Blocks on an async device read. Only updaters that support application package transfer can
    /// report a finished transfer; any other updater counts as not loaded.
    /// </summary>
    private bool IsDfuImageLoaded(IFittingInstrument fi)
    {
        return AsyncHelper.RunSync(
            async () =>
            {
                IDeviceFirmwareUpdateService deviceFirmwareUpdateService = await FittingDataManager.FirmwareUpdateManager
                    .GetProductUpdaterAsync(fi.Side);

                if (deviceFirmwareUpdateService is IApplicationPackageTransfer applicationPackageTransfer)
                {
                    return await applicationPackageTransfer.ReadIsApplicationPackageTransferCompleteAsync();
                }

                return false;
            });
    }
    private void GetEstimatedTime(out int minTime, out int maxTime)
    {
        // The left side's programmer is preferred; the null-forgiving operator assumes at least
        // one side exists.
        var programmerInformation = (LeftSideInfo?.Instrument.CommServices.CommunicationsManager.ProgrammerModel.ProgrammerInformation
                             ?? RightSideInfo?.Instrument.CommServices.CommunicationsManager.ProgrammerModel.ProgrammerInformation)!;
        var programmerType = programmerInformation.ProgrammerType;

        // Instruments without a marketed controller count as done. All stops at the first
        // instrument that needs a transfer, so each check before it does a blocking device read.
        // An empty instrument list also gives 1 to 2.
        if (ViewModelContext.Instruments.All(i => i.MarketedHearingAidController == null || IsDfuImageLoaded(i)))
        {
            // fw update step was skipped for all instruments, so force it to be fast
            minTime = 1;
            maxTime = 2;
        }
        else if (programmerType == ProgrammerType.ZenvaTec)
        {
            minTime = 4;
            maxTime = 6;
        }
        else if (programmerType == ProgrammerType.NoahlinkWireless || programmerType == ProgrammerType.NoahlinkWireless2)
        {
            minTime = 3;
            maxTime = 4;
        }
        else if (programmerType == ProgrammerType.Bluegiga || programmerType == ProgrammerType.VirtualWireless || programmerType == ProgrammerType.Nordic)
        {
            // Example: a binaural update on this group estimates 7 to 13, and a single side 4 to
            // 5.
            minTime = SideIncluded == FittingSide.Binaural ? 7 : 4;
            maxTime = SideIncluded == FittingSide.Binaural ? 13 : 5;
        }
        else if ((programmerType == ProgrammerType.Speedport) || (programmerInformation.ProgrammerSubType == "HiPro2") || (programmerType == ProgrammerType.VirtualWired))
        {
            minTime = 2;
            maxTime = 3;
        }
        else if (programmerType == ProgrammerType.NoahlinkWired)
        {
            minTime = SideIncluded == FittingSide.Binaural ? 7 : 4;
            maxTime = SideIncluded == FittingSide.Binaural ? 8 : 5;
        }
        else
        {
            // default to slow
            minTime = SideIncluded == FittingSide.Binaural ? 30 : 15;
            maxTime = SideIncluded == FittingSide.Binaural ? 32 : 16;
        }
    }
}
