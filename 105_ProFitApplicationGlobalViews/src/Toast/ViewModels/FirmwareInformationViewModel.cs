using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Utils;
using ProFit.Application.FittingViews.DeviceUpdate;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.Toast.ViewModels;

/// <summary>
/// Exposes one discovery record's firmware details for binding: version strings, configuration, and
/// whether tier or firmware updates apply. Every property reads through to the record on each
/// access, so pointing at a new record needs a new instance, which DetectedAidViewModel creates on
/// update.
/// </summary>
public class FirmwareInformationViewModel : PropertyChangedViewModel
{
    private IAidDiscoveryData _discoveredAid;

    public FirmwareInformationViewModel(IAidDiscoveryData aidDiscoveryData)
    {
        _discoveredAid = aidDiscoveryData.ThrowIfNull(nameof(aidDiscoveryData));
    }

    /// <summary>
    /// Both version strings are null without a version and differ only in the boolean passed to the
    /// helper.
    /// </summary>
    public string FirmwareVersionString
        => FirmwareVersion == null ? null : DeviceInformationHelper.GetFirmwareVersionInformation(FirmwareVersion, true);

    public string FirmwareVersionExtendedString
        => FirmwareVersion == null ? null : DeviceInformationHelper.GetFirmwareVersionInformation(FirmwareVersion, false);

    public FirmwareVersion FirmwareVersion => _discoveredAid.FirmwareVersion;

    public FirmwareConfigurationVersion FirmwareConfiguration => _discoveredAid.FirmwareConfiguration;

    public bool IsTierUpdateAvailable => TierUpdateSideInfoViewModel.IsTierUpdateSupported(_discoveredAid.MarketedHearingAidConfiguration, _discoveredAid.IsDemoUnit);

    /// <summary>
    /// A firmware update counts as available whenever the record carries upgrade info.
    /// </summary>
    public bool IsFirmwareUpdateAvailable => _discoveredAid.FirmwareUpgradeInfo != null;
}
