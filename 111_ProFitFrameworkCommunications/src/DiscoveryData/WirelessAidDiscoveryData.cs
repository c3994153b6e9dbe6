/*
 * Gathers and holds what is known about one wireless hearing aid found over Bluetooth LE, so that
 * it can be shown and checked before fitting starts. The constructors take identity, address,
 * signal strength and an initial discovery status from a connection or an advertisement.
 * LoadHearingAidInfoAsync then reads GATT characteristics in a fixed order: serial number,
 * discovery values, aid side and the other aid's serial number. It then hands over to the subclass
 * hook and finishes with the battery level and the firmware update path. It stops early when the
 * status becomes Unrecognized or Unsupported. Most flag properties read the discovery values that
 * ReadDiscoveryDataAsync stores, so they can only be used after that read has succeeded.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Utils;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.DiscoveryData
{
    public abstract class WirelessAidDiscoveryData : IWirelessAidDiscoveryData
    {
        /// <summary>
        /// Stays null until ReadDiscoveryDataAsync assigns it, so GetDiscoveryDataValue and
        /// PatientName throw a NullReferenceException if they are called earlier.
        /// </summary>
        DigitalInstrumentValues _wirelessDiscoveryData;
        /// <summary>
        /// Null when an object is built through the constructor without version data, which makes
        /// FirmwareVersion and FirmwareConfiguration null as well.
        /// </summary>
        private readonly VersionsCharacteristicData _versionData;

        /// <summary>
        /// Subclasses supply the parameter keys and delegates, so the same lookups in this class
        /// work with each product's own set of discovery values.
        /// </summary>
        protected abstract ParameterIdentifier IsDemoUnitKey { get; }
        protected abstract ParameterIdentifier AllowedToBeReadByAnyZenrovioInspireKey { get; }
        protected abstract ParameterIdentifier IsResetSettingsInProgressKey { get; }
        protected abstract ParameterIdentifier IsBrandedBySuiteKey { get; }
        protected abstract ParameterIdentifier PatientNameKey { get; }
        protected abstract Func<bool> GetIsFirmwareUpdateInProgress { get; }
        protected abstract Func<int> GetFittingFormulaId { get; }
        protected abstract Task PopulateInstrumentIdsFromGattAsync(string otherAidSerialNumber, IBleDeviceConnection wirelessConnection);
        public abstract PRINOZO.VirtualFitting.ComponentFramework.Data.FittingProgress FittingProgress { get; }

        /// <summary>
        /// May be null; ReadDiscoveryDataAsync then gets a null support result and marks the aid
        /// Unsupported.
        /// </summary>
        protected IInstrumentConfigurationProvider InstrumentConfigurationProvider { get; }
        protected Logger Log { get; }

        /// <summary>
        /// For discovery of self-announce hearing aids
        /// </summary>
        protected WirelessAidDiscoveryData(
            IInstrumentConfigurationProvider instrumentConfigurationProvider,
            VersionsCharacteristicData versionData, Logger log)
        {
            // This constructor leaves AdvertisementData, SessionId, SignalStrength,
            // DeviceConnectionAddress and BleDeviceIdentity unset, so ProgrammableDevice is null
            // on this path.
            Log = log.ThrowIfNull(nameof(log));
            DiscoveryStatus = AidDiscoveryStatus.Supported;

            _versionData = versionData.ThrowIfNull(nameof(versionData));
            InstrumentConfigurationProvider = instrumentConfigurationProvider;
        }
        /// <summary>
        ///  For discovery of aids that are not able to self-announce
        /// </summary>
        protected WirelessAidDiscoveryData(
            IInstrumentConfigurationProvider instrumentConfigurationProvider,
            IAdvertisementData advertisementData, Logger log,
            int sessionId)
            : this(instrumentConfigurationProvider, advertisementData, null, null,
                log, sessionId)
        {
            // Overrides the Supported status that the chained constructor set; the connection and
            // version data are passed as null, so the firmware version properties stay null.
            DiscoveryStatus = AidDiscoveryStatus.AidPowerCycleRequiredByProgrammer;
        }

        /// <summary>
        ///  For discovery of aids that are able to self-announce
        /// </summary>
        protected WirelessAidDiscoveryData(
            IBleDeviceConnection wirelessConnection,
            IAdvertisementData adData,
            IInstrumentConfigurationProvider instrumentConfigurationProvider,
            VersionsCharacteristicData versionData,
            Logger log,
            int sessionId)
            : this(instrumentConfigurationProvider, adData,
                wirelessConnection, versionData, log, sessionId)
        {
            // The chained constructor runs first, so these checks happen after it has already used
            // both arguments, and it treats a null connection as if no connection were given.
            wirelessConnection.ThrowIfNull(nameof(wirelessConnection));
            _versionData = versionData.ThrowIfNull(nameof(versionData));
        }

        private WirelessAidDiscoveryData(
            IInstrumentConfigurationProvider instrumentConfigurationProvider,
            IAdvertisementData advertisementData,
            IBleDeviceConnection bleDeviceConnectionIfAvailable,
            VersionsCharacteristicData versionsCharacteristicDataIfAvailable,
            Logger log, int sessionId)
        {
            // Signal strength, identity and address come from the connection when one is given and
            // from the advertisement otherwise, so the advertisement is always required.
            AdvertisementData = advertisementData.ThrowIfNull(nameof(advertisementData));

            Log = log.ThrowIfNull(nameof(log));
            InstrumentConfigurationProvider = instrumentConfigurationProvider;
            SessionId = sessionId;
            DiscoveryStatus = AidDiscoveryStatus.Supported;

            // The connection's signal strength is preferred; the advertising device's value is
            // used only when the connection is null.
            SignalStrength = ProFitBluetoothConnection.ConvertBLESignalStrengthToPercent(
                bleDeviceConnectionIfAvailable?.SignalStrength
                ?? advertisementData.AdvertisingDevice.SignalStrength);

            // A connection's identity is taken only when the connection supports the security
            // manager and is already identified; a connection that is not identified leaves
            // BleDeviceIdentity null.
            if (bleDeviceConnectionIfAvailable is IBleSecurityManagerDeviceConnection connectionIfAvailable
            && connectionIfAvailable.IsIdentified)
            {
                BleDeviceIdentity = connectionIfAvailable.DeviceIdentity;
            }
            else if (bleDeviceConnectionIfAvailable == null
                && advertisementData.AdvertisingDevice?.DeviceIdentity != null)
            {
                BleDeviceIdentity = advertisementData.AdvertisingDevice.DeviceIdentity;
            }

            DeviceConnectionAddress = bleDeviceConnectionIfAvailable?.DeviceAddress
                ?? advertisementData.DeviceAddress;

            if (BleDeviceIdentity?.IdentityAddress != null)
            {
                Log.BleInfo($"BLE device {DeviceConnectionAddress} is known at identity address {BleDeviceIdentity.IdentityAddress}");
            }

            _versionData = versionsCharacteristicDataIfAvailable;
        }


        public virtual async Task LoadHearingAidInfoAsync(IBleDeviceConnection wirelessConnection)
        {
            // Refuses to load data from a different physical device. Identity addresses are
            // compared only when both are known, and resolving keys are compared only when neither
            // is reported null or zero by GetIsIrkNullOrZero.
            if (wirelessConnection is IBleSecurityManagerDeviceConnection connection
            && BleDeviceIdentity != null)
            {
                var connectionDeviceIdentity = connection.DeviceIdentity;
                
                var areIdentitiesDifferent = false;
                if (BleDeviceIdentity.IdentityAddress != null
                    && connectionDeviceIdentity?.IdentityAddress != null
                    && !BleDeviceIdentity.IdentityAddress.Equals(connectionDeviceIdentity.IdentityAddress))
                {
                    areIdentitiesDifferent = true;
                }
                if (!BleDeviceIdentity.IdentityResolvingKey.GetIsIrkNullOrZero()
                    && connectionDeviceIdentity?.IdentityResolvingKey?.GetIsIrkNullOrZero() == false
                    && !BleDeviceIdentity.IdentityResolvingKey.SequenceEqual(
                        connectionDeviceIdentity.IdentityResolvingKey))
                {
                    areIdentitiesDifferent = true;
                }

                if (areIdentitiesDifferent)
                {
                    throw new InvalidOperationException("Using a different device than the device that was originally used.");
                }
            }

            await ReadSerialNumberAsync(wirelessConnection).ConfigureAwait(false);
            // Nothing in this class sets Unrecognized; the check lets a subclass stop the load
            // after the serial number read.
            if (DiscoveryStatus == AidDiscoveryStatus.Unrecognized)
            {
                return;
            }

            await ReadDiscoveryDataAsync(wirelessConnection).ConfigureAwait(false);
            // ReadDiscoveryDataAsync sets Unsupported when the configuration is not supported;
            // side, partner and battery data are then never read.
            if (DiscoveryStatus == AidDiscoveryStatus.Unsupported)
            {
                return;
            }

            try
            {
                Log.BleInfo($"Attempting to retrieve {nameof(ISideGattCharacteristic)} from {wirelessConnection.DeviceAddress}");
                var characteristic = await wirelessConnection.GetGattCharacteristicAsync<ISideGattCharacteristic>().ConfigureAwait(false);
                var aidSide = await characteristic.ReadSideAsync().ConfigureAwait(false);
                AidSide = aidSide;
                // The connection's own side wins; the side reported by the aid is used only when
                // the connection side is Unknown.
                ConnectionSide = wirelessConnection.Side == Side.Unknown
                    ? AidSide
                    : wirelessConnection.Side;
            }
            catch
            {
                Log.BleWarn($"Failed to retrieve the HA Side characteristic, or read required data from it, on device {wirelessConnection.DeviceAddress}");
                // A bare throw keeps the original stack trace after the warning is logged, so the
                // load fails at this step.
                throw;
            }

            string otherSideAidSerialNumber;
            try
            {
                Log.BleInfo($"Attempting to retrieve {nameof(IOtherHearingAidIdGattCharacteristic)} from {wirelessConnection.DeviceAddress}");
                var characteristic = await wirelessConnection.GetGattCharacteristicAsync<IOtherHearingAidIdGattCharacteristic>().ConfigureAwait(false);
                otherSideAidSerialNumber = await characteristic.ReadOppositeSideSerialNumberAsync().ConfigureAwait(false);
            }
            catch
            {
                Log.BleWarn($"Failed to retrieve the Other HA ID characteristic, or read required data from it, on device {wirelessConnection.DeviceAddress}");
                throw;
            }

            // Subclass hook that sets product-specific identifiers, such as the wireless
            // identities and NFMI addresses, from the partner's serial number and the open
            // connection.
            await PopulateInstrumentIdsFromGattAsync(otherSideAidSerialNumber, wirelessConnection);

            await SetBatteryLevelsAsync(wirelessConnection).ConfigureAwait(false);

            // Runs last because the update path depends on DiscoveryStatus, on
            // MarketedHearingAidConfiguration, which a subclass sets, and on FirmwareVersion.
            FirmwareUpgradeInfo = GetFirmwareUpdateInfo();
        }

        protected virtual IProductUpdatePath GetFirmwareUpdateInfo()
        {
            // Legacy products get no update path; this class never assigns Legacy, so only a
            // subclass can make this branch run.
            if (IsLegacyInspireProduct)
            {
                return null;
            }

            return NGDataUtils.GetNextFirmwareUpdatePath(MarketedHearingAidConfiguration, FirmwareVersion);
        }

        protected T GetDiscoveryDataValue<T>(ParameterIdentifier key, T defaultValue = default)
        {
            // The stored value is cast with (T), so T must match the boxed type exactly; a bool
            // stored as an int, for example, throws InvalidCastException. A missing key returns
            // defaultValue.
            if (_wirelessDiscoveryData.TryGetValue(key, out var value))
            {
                return (T)value;
            }
            return defaultValue;
        }

        protected async Task ReadSerialNumberAsync(IBleDeviceConnection wirelessConnection)
        {

            try
            {
                Log.BleInfo($"Attempting to retrieve {nameof(IHearingAidIdGattCharacteristic)} from {wirelessConnection.DeviceAddress}");
                var characteristic = await wirelessConnection.GetGattCharacteristicAsync<IHearingAidIdGattCharacteristic>().ConfigureAwait(false);
                var serialNumber = await characteristic.ReadSerialNumberAsync().ConfigureAwait(false);
                SerialNumber = serialNumber;
            }
            catch
            {
                Log.BleWarn($"Failed to retrieve the HA ID characteristic, or read required data from it, on device {wirelessConnection.DeviceAddress}");
                throw;
            }
        }

        protected async Task ReadDiscoveryDataAsync(IBleDeviceConnection wirelessConnection)
        {
            try
            {
                Log.BleInfo($"Attempting to retrieve {nameof(IHearingAidInfoGattCharacteristic)} from {wirelessConnection.DeviceAddress}");
                var characteristic = await wirelessConnection.GetGattCharacteristicAsync<IHearingAidInfoGattCharacteristic>().ConfigureAwait(false);

                ConfigurationSupportResult? isSupported = null;
                int? hacid = null;
                try
                {
                    _wirelessDiscoveryData = await characteristic.GetWirelessDiscoveryDataAsync().ConfigureAwait(false);

                    // A missing configuration id becomes 0, and 0 is passed on for the support
                    // check instead of stopping the read.
                    hacid = GetDiscoveryDataValue(Mda.HearingAidConfigurationId, defaultValue: 0);

                    // With a null provider isSupported stays null, which the check below treats as
                    // not Supported.
                    isSupported = InstrumentConfigurationProvider?.IsConfigurationSupported(hacid, FirmwareConfiguration);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    // Only out-of-range errors whose parameter name contains "version", in any
                    // case, are absorbed; every other exception goes on to the outer catch and is
                    // rethrown.
                    if (!ex.ParamName.Contains("version", StringComparison.OrdinalIgnoreCase))
                    {
                        throw;
                    }

                    // After this logged error isSupported is still null, so the aid is marked
                    // Unsupported and the load does not fail.
                    Log.BleError($"Failed to obtain HACID from HA Info characteristic on device {wirelessConnection.DeviceAddress}", ex);
                }

                // Any result other than Supported, including null from a missing provider or a
                // version error, makes the aid Unsupported.
                if (isSupported != ConfigurationSupportResult.Supported)
                {
                    DiscoveryStatus = AidDiscoveryStatus.Unsupported;
                    Log.BleInfo($"Changed DiscoveryStatus to {DiscoveryStatus} for DeviceAddress: {wirelessConnection.DeviceAddress}, SN: {SerialNumber}, HACID: {hacid}, FWConfig: {FirmwareConfiguration}; supported status = {isSupported}");
                    return;
                }
            }
            catch
            {
                Log.BleWarn($"Failed to retrieve the HA Info characteristic, or read required data from it, on device {wirelessConnection.DeviceAddress}");
                throw;
            }
        }

        private async Task SetBatteryLevelsAsync(IBleDeviceConnection wirelessConnection)
        {
            // Voltage is set to a fixed 100 on every call; only the percentage is read from the
            // device.
            BatteryVoltage = 100;

            var batteryPercent = await wirelessConnection.TryReadBatteryPercentAsync(Log);
            BatteryPercent = batteryPercent;
        }

        public async Task RefreshBatteryLevelAsync()
        {
            try
            {
                Log.BleInfo($"Attempting to refresh the battery level for {DeviceConnectionAddress}");

                // Opens a separate connection for each refresh, and the using block disposes it
                // once the battery has been read.
                using (var connection = await TaskConnectToDevice
                    .OpenBleConnectionAsync(ProgrammableDevice as IBleProgrammableDevice))
                {
                    await SetBatteryLevelsAsync(connection);
                }

                // Raised only after a successful read; any failure goes to the catch below, which
                // logs it and does not raise the event.
                BatteryLevelUpdated?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // On the self-announce path with no advertisement ProgrammableDevice is null, so
                // the address and side are left empty in the message.
                Log.BleWarn(
                    $"An error occurred while opening a connection and refrreshing the battery status for {ProgrammableDevice?.DeviceAddress} on {ProgrammableDevice?.Side}",
                    ex);
            }
        }

        public void LogDiscovery(DiscoveredAidInfoLogger.AidDiscoveryType discoveryType)
        {
            DiscoveredAidInfoLogger.LogDiscoveredInfo(this, Log, discoveryType);
        }

        public int SessionId { get; }

        /// <summary>
        /// Null when the object was built without advertisement data.
        /// </summary>
        public IProgrammableDevice ProgrammableDevice => AdvertisementData?.AdvertisingDevice;

        public IMarketedHearingAidConfiguration MarketedHearingAidConfiguration { get; protected set; }

        // Get from _versionData instead of wirelessDiscoveryData
        public FirmwareVersion FirmwareVersion => _versionData?.FirmwareVersion;

        /// <summary>
        /// Null together with _versionData; ReadDiscoveryDataAsync passes this value into the
        /// support check.
        /// </summary>
        public FirmwareConfigurationVersion FirmwareConfiguration => _versionData?.FirmwareConfigurationVersion;

        public IProductUpdatePath FirmwareUpgradeInfo { get; protected set; }

        public DeviceAddress DeviceConnectionAddress { get; }

        public IBleDeviceIdentity BleDeviceIdentity { get; }

        public IWirelessIdentity WirelessIdentity { get; protected set; }

        public IWirelessIdentity PairedAidWirelessIdentity { get; protected set; }

        public string AidNFMIAddress { get; protected set; }

        public string PairedAidNFMIAddress { get; protected set; }

        public string SerialNumber { get; private set; }

        /// <summary>
        /// Calls the subclass delegate on every read, so the value is not cached.
        /// </summary>
        public PRINOZO.VirtualFitting.ComponentFramework.Data.FittingFormulaName FittingFormula => PRINOZO.VirtualFitting.ComponentFramework.Data.FittingFormulaName.FromId(GetFittingFormulaId());

        /// <summary>
        /// The ContainsKey check returns null for a missing key before the cast is tried; it throws
        /// if discovery data has not been loaded yet.
        /// </summary>
        public string PatientName => _wirelessDiscoveryData.ContainsKey(PatientNameKey) ? GetDiscoveryDataValue<string>(PatientNameKey) : null;

        public double BatteryVoltage { get; private set; }

        public double BatteryPercent { get; private set; }
        public event EventHandler BatteryLevelUpdated;

        /// <summary>
        /// Always false for this type, whichever constructor was used.
        /// </summary>
        public bool SelfAnnounced => false;

        public double SignalStrength { get; }

        public bool AllowedToBeReadByAnyZenrovioInspire
        {
            get { return GetDiscoveryDataValue(AllowedToBeReadByAnyZenrovioInspireKey, defaultValue: false); }
        }
        public bool IsResetSettingsInProgress
        {
            get { return GetDiscoveryDataValue(IsResetSettingsInProgressKey, defaultValue: false); }
        }
        public bool IsFirmwareUpdateInProgress
        {
            // Unlike the other flags, this calls a subclass delegate and does not read the stored
            // discovery values.
            get { return GetIsFirmwareUpdateInProgress(); }
        }
        public bool IsBrandedBySuite
        {
            get { return GetDiscoveryDataValue(IsBrandedBySuiteKey, defaultValue: false); }
        }

        public bool IsDemoUnit
        {
            get { return GetDiscoveryDataValue(IsDemoUnitKey, defaultValue: false); }
        }

        public bool IsScifAllowed
        {
            get { return GetDiscoveryDataValue(Mda.IsScifAllowed, defaultValue: false); }
        }

        public bool IsInTestMode
        {
            get { return GetDiscoveryDataValue(Mda.InUserTestMode, defaultValue: false); }
        }

        public bool IsChangedByBestFitPro
        {
            get { return GetDiscoveryDataValue(Mda.IsChangedByBestFitPro, defaultValue: false); }
        }
        public bool IsReceiverChangeInProgress
        {
            get { return GetDiscoveryDataValue(Mda.ReceiverChangeInProgress, defaultValue: false); }
        }

        public Side AidSide { get; private set; }

        public Side ConnectionSide { get; private set; }

        /// <summary>
        /// Only Supported allows fitting, so Unsupported, AidPowerCycleRequiredByProgrammer and any
        /// other status block it.
        /// </summary>
        public bool CanStartFitting => DiscoveryStatus == AidDiscoveryStatus.Supported;

        /// <summary>
        /// The constructors start at Supported or AidPowerCycleRequiredByProgrammer;
        /// ReadDiscoveryDataAsync may change it to Unsupported, and subclasses can set it through
        /// the protected setter.
        /// </summary>
        public AidDiscoveryStatus DiscoveryStatus { get; protected set; }

        public bool IsLegacyInspireProduct => DiscoveryStatus == AidDiscoveryStatus.Legacy;

        public IAdvertisementData AdvertisementData { get; }

        /// <summary>
        /// Always null here.
        /// </summary>
        public PRINOZO.VirtualFitting.ComponentFramework.Data.FitDepth FitDepth =>
            null;
    }

}
