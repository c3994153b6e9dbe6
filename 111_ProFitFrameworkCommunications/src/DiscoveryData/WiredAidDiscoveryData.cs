/*
 * Holds what wired discovery learned about one hearing aid. Versions, side and address come from
 * the device and its connection. Every other field is read on demand from a map of parameter
 * values, falling back to a default when the map is null or lacks the key. The status starts as
 * the value passed to the constructor. LoadHearingAidInfoAsync then either lowers it to
 * Unsupported, or sets the marketed configuration and upgrade path, possibly lowering it to
 * Unrecognized.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using ProFit.Framework.Communications.Interfaces;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.Programmers;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Utils;
using System;
using System.Globalization;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using ProFit.Framework.Communications.CatalogOverride;
using PRINOZO.TeldeLia.DataAccess;
using static ProFit.Framework.Communications.DiscoveryData.DiscoveredAidInfoLogger;
using static PRINOZO.TeldeLia.Parameters.ManufacturerDataArea.Mda;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;
using IMarketedHearingAidConfiguration = PRINOZO.TeldeLia.Definition.ProductStructures.IMarketedHearingAidConfiguration;

namespace ProFit.Framework.Communications.DiscoveryData;

public class WiredAidDiscoveryData : IWiredAidDiscoveryData
{
    /// <summary>
    /// Null for limited discovery data, in which case every parameter-backed property returns its
    /// type's default.
    /// </summary>
    private readonly DigitalInstrumentValues? _wiredDiscoveryParameterData;
    private static ParameterIdentifier SerialNumberParameter = new ParameterIdentifier("DeviceManufacturing", "SerialNumber");
    private readonly Logger _log;

    private const string LoggerCategory = "Wired Discovery";

    /// <summary>
    /// The factory reads exactly these parameters from the firmware, so they are the ones expected
    /// to be in the value map.
    /// </summary>
    public static readonly ParameterIdentifier[] WiredDiscoveryParameterIdentifiers =
    {
        Mda.ManufacturingState,
        Mda.IsDemoUnit,
        SerialNumberParameter,
        Mda.HearingAidLockCode,
        Mda.IsFirmwareUpdateInProgress,
        Mda.IsResetSettingsInProgress,
        Mda.IsBrandedBySuite,
        Mda.FittingProgress,
        Mda.PatientName,
        Mda.FitDepth,
        Mda.FittingFormula,
        Mda.AllowedToBeReadByAnyZenrovioInspire,
        Mda.PediatricGroup
    };

    public AidDiscoveryStatus DiscoveryStatus { get; private set; }

    public IProgrammableDevice ProgrammableDevice { get; }

    public IMarketedHearingAidConfiguration? MarketedHearingAidConfiguration { get; private set; }
    public FirmwareConfigurationVersion FirmwareConfiguration { get; }
    public FirmwareVersion FirmwareVersion { get; }
    public IProductUpdatePath? FirmwareUpgradeInfo { get; private set; }
    public DeviceAddress DeviceConnectionAddress { get; }
    public IWirelessIdentity WirelessIdentity { get; }

    public IWirelessIdentity? PairedAidWirelessIdentity => null;

    public string SerialNumber { get => GetDiscoveryDataValue<string>(SerialNumberParameter); }
    public string PatientName { get => GetDiscoveryDataValue<string>(Mda.PatientName); }
    public int PediatricGroup { get => GetDiscoveryDataValue<int>(Mda.PediatricGroup); }

    /// <summary>
    /// With no value in the map this resolves FromId(0).
    /// </summary>
    public FittingFormulaName FittingFormula { get => FittingFormulaName.FromId(GetDiscoveryDataValue<int>(Mda.FittingFormula)); }
    /// <summary>
    /// Uses the side from the marketed configuration once LoadHearingAidInfoAsync has set it,
    /// otherwise the side reported by the device.
    /// </summary>
    public Side AidSide => MarketedHearingAidConfiguration?.Side ?? ConnectionSide;
    public Side ConnectionSide { get; }
    public bool AllowedToBeReadByAnyZenrovioInspire => GetDiscoveryDataValue<bool>(Mda.AllowedToBeReadByAnyZenrovioInspire);

    /// <summary>
    /// True only after LoadHearingAidInfoAsync set a configuration and left the status Supported;
    /// an Unrecognized aid has a configuration but cannot start fitting.
    /// </summary>
    public bool CanStartFitting => DiscoveryStatus == AidDiscoveryStatus.Supported
                                   && MarketedHearingAidConfiguration != null;

    public bool IsResetSettingsInProgress => GetDiscoveryDataValue<bool>(Mda.IsResetSettingsInProgress);

    public bool IsFirmwareUpdateInProgress => GetDiscoveryDataValue<bool>(Mda.IsFirmwareUpdateInProgress);
    public bool IsBrandedBySuite => GetDiscoveryDataValue<bool>(Mda.IsBrandedBySuite);
    public bool IsDemoUnit => GetDiscoveryDataValue<bool>(Mda.IsDemoUnit);
    public bool IsScifAllowed => false;
    public bool IsInTestMode => GetDiscoveryDataValue<bool>(Mda.InUserTestMode);
    public bool IsChangedByBestFitPro => GetDiscoveryDataValue<bool>(Mda.IsChangedByBestFitPro);
    public bool IsReceiverChangeInProgress => GetDiscoveryDataValue<bool>(Mda.ReceiverChangeInProgress);
    /// <summary>
    /// The lock code is stored as an int; with no data this yields "0".
    /// </summary>
    public string HearingAidLockCode => GetDiscoveryDataValue<int>(Mda.HearingAidLockCode).ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// The unchecked cast wraps negative values, so -1 becomes 4294967295.
    /// </summary>
    public FitDepth FitDepth => FitDepth.FromUnsignedInt((uint)GetDiscoveryDataValue<int>(Mda.FitDepth));

    public bool IsLegacyInspireProduct => DiscoveryStatus == AidDiscoveryStatus.Legacy;

    // Bluetooth not supported for wired connections. Return Null.
    public IBleDeviceIdentity? BleDeviceIdentity => null;


    public FittingProgress FittingProgress { get => GetDiscoveryDataValue<FittingProgress>(Mda.FittingProgress); }

    /// <summary>
    /// Starts null and is assigned only by code outside this class.
    /// </summary>
    public bool? IsBadCableDetected { get; set; } = null;

    /// <summary>
    /// Casting the stored object to T unboxes it, so a key holding a different type than requested
    /// throws InvalidCastException rather than returning the default.
    /// </summary>
    protected T? GetDiscoveryDataValue<T>(ParameterIdentifier key, T? defaultValue = default)
    {
        // Comparing with true folds two cases into the default branch: a null map (null result)
        // and a missing key (false).
        return _wiredDiscoveryParameterData?.TryGetValue(key, out object? value) == true
            ? (T?)value
            : defaultValue;
    }

    public WiredAidDiscoveryData(IProgrammableDevice device,
                                 IProFitDeviceConnection wiredConnection,
                                 AidDiscoveryStatus discoveryStatus,
                                 DigitalInstrumentValues? wiredParameterData,
                                 Logger logger)
    {
        // The device is dereferenced below without a check; the factory validates it before
        // calling.
        _log = logger.ThrowIfNull(nameof(logger));

        DiscoveryStatus = discoveryStatus;

        ProgrammableDevice = device;
        ConnectionSide = device.Side;
        DeviceConnectionAddress = device.DeviceAddress;

        // When the connection is null, FirmwareConfiguration and FirmwareVersion keep their
        // default null values.
        if (wiredConnection != null!)
        {
            FirmwareConfiguration = wiredConnection.FirmwareConfigurationVersion!;
            FirmwareVersion = wiredConnection.FirmwareVersion!;
        }

        // Must be assigned before SerialNumber is read for the wireless identity below, otherwise
        // the pairing ID would come from an empty map.
        _wiredDiscoveryParameterData = wiredParameterData;

        // start the wireless identity completely disconnected
        WirelessIdentity = new DisconnectedWirelessIdentity
        {
            AidPairingId = SerialNumber
        };


        // No initialization line is logged while the status is still Initializing.
        if (discoveryStatus != AidDiscoveryStatus.Initializing)
        {
            _log.Info(LoggerCategory,
                FormattableString.Invariant($"Initialized discovery data for SN: {SerialNumber}, FW: {FirmwareVersion}, FW Config: {FirmwareConfiguration}, ConnectionSide: {ConnectionSide}, DiscoveryStatus: {discoveryStatus}"));
        }
    }

    public void LogDiscovery(AidDiscoveryType discoveryType)
    {
        DiscoveredAidInfoLogger.LogDiscoveredInfo(this, _log, discoveryType);
    }

    /// <summary>
    /// Runs after construction. It reads the configuration key from the firmware and checks it
    /// against the firmware configuration taken from the connection.
    /// </summary>
    public async Task LoadHearingAidInfoAsync(IFirmwareControl firmwareControl)
    {
        try
        {
            var hearingAidConfigurationId = await firmwareControl.GetComponent<IHearingAidConfigurationAccess>().ReadHearingAidConfigurationKeyAsync().ConfigureAwait(false);

            var provider = NGDataUtils.RepositoryContainer.GetRepository<IInstrumentConfigurationProvider>();

            var supportedResult = provider.IsConfigurationSupported(hearingAidConfigurationId.HearingAidConfigurationId, FirmwareConfiguration);

            // Returning here leaves the configuration null, so CanStartFitting is false and
            // AidSide falls back to ConnectionSide.
            if (supportedResult != ConfigurationSupportResult.Supported)
            {
                DiscoveryStatus = AidDiscoveryStatus.Unsupported;

                _log.Info(LoggerCategory, FormattableString.Invariant($"Changed DiscoveryStatus to {DiscoveryStatus} for SN: {SerialNumber}, HACID: {hearingAidConfigurationId.HearingAidConfigurationId}, FWConfig: {FirmwareConfiguration}; supported status = {supportedResult}"));
                return;
            }

            MarketedHearingAidConfiguration = MarketedHearingAidConfigurationFactory.Common.CreateMarketedHearingAidConfiguration(hearingAidConfigurationId, provider);

            _log.Info(LoggerCategory,
                         FormattableString.Invariant($"Initialized MHAC discovery data for SN: {SerialNumber}, Side: {AidSide}, HACID: {MarketedHearingAidConfiguration.HearingAidConfigurationId}"));

            // The catalog check receives this instance, so it runs only after the configuration is
            // set. A mismatch lowers the status but processing continues.
            if (!CatalogService.IsDiscoveryInfoCompatibleWithCatalog(this))
            {
                DiscoveryStatus = AidDiscoveryStatus.Unrecognized;
                _log.Info(LoggerCategory, FormattableString.Invariant($"Changing DiscoveryStatus to {DiscoveryStatus} for SN: {SerialNumber}; incompatible with catalog"));
            }

            // The upgrade path is computed for both Supported and Unrecognized aids.
            FirmwareUpgradeInfo =
                NGDataUtils.GetNextFirmwareUpdatePath(this.MarketedHearingAidConfiguration,
                                                  this.FirmwareVersion);
        }
        catch
        {
            // Logs and rethrows the original exception; any status or configuration already set by
            // this method stays as it was.
            _log.Info(LoggerCategory, FormattableString.Invariant($"Failed to initialize MHAC discovery data for SN: {SerialNumber}"));
            throw;
        }
    }
}
