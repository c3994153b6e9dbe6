/*
 * Describes an aid found during discovery as read-only properties. They cover device and
 * connection identity, firmware and marketed configuration, stored patient and fitting details,
 * and state flags such as demo, test mode or update in progress. A discovery status and
 * CanStartFitting summarise whether the aid can be fitted.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using ProFit.Framework.Utils;

namespace ProFit.Framework.Communications.Interfaces;

/// <summary>
/// IAidDiscoveryData collects various information about a visible aid for discovery purpose.
/// </summary>
public interface IAidDiscoveryData
{
    IProgrammableDevice ProgrammableDevice { get; }

    IMarketedHearingAidConfiguration MarketedHearingAidConfiguration { get; }

    FirmwareConfigurationVersion FirmwareConfiguration { get; }

    FirmwareVersion FirmwareVersion { get; }

    FittingFormulaName FittingFormula { get; }

    IProductUpdatePath FirmwareUpgradeInfo { get; }

    DeviceAddress DeviceConnectionAddress { get; }

    IBleDeviceIdentity BleDeviceIdentity { get; }

    IWirelessIdentity WirelessIdentity { get; }

    IWirelessIdentity PairedAidWirelessIdentity { get; }

    string SerialNumber { get; }

    string PatientName { get; }

    bool AllowedToBeReadByAnyZenrovioInspire { get; }

    bool IsResetSettingsInProgress { get; }

    bool IsFirmwareUpdateInProgress { get; }

    bool IsBrandedBySuite { get; }

    bool IsDemoUnit { get; }

    bool IsScifAllowed { get; }

    bool IsInTestMode { get; }

    bool IsChangedByBestFitPro { get; }

    bool IsReceiverChangeInProgress { get; }

    /// <summary>
    /// AidSide and ConnectionSide are kept as two separate values, one for the aid itself and one
    /// for the connection.
    /// </summary>
    Side AidSide { get; }

    Side ConnectionSide { get; }

    bool CanStartFitting { get; }

    /// <summary>
    /// AidDiscoveryStatus has several names that share one value. For example, Found, Success and
    /// Supported are all 3, so comparing statuses cannot tell such aliases apart.
    /// </summary>
    AidDiscoveryStatus DiscoveryStatus { get; }

    bool IsLegacyInspireProduct { get; }

    FittingProgress FittingProgress { get; }

    FitDepth FitDepth { get; }
}
