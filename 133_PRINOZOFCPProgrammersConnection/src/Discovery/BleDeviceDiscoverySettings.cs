/*
 * Holds the options for one BLE discovery run as named entries in the settings store of the
 * DeviceDiscoverySettings base class, which keeps them across serialization. The main constructor
 * checks that the filter set needed by the chosen identifier filter mode is present, then writes
 * every argument through the property setters. The parameterless constructor supplies defaults.
 * Each getter reads its entry back by key, passing a fallback value.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

#nullable enable

namespace PRINOZO.FCP.Programmers.Connection.Discovery
{
    // It would be a lot nicer to use compiler nullable reference checking here, but trying to be backwards compatible to target framework .NET 4.6.2, which doesn't know anything
    // about about nullable references. Additionally since a lot of APIs can't selectively discern when the atrribute is targeted because of lack of APIs since it's an older framework,
    // have to use the clunky #nullable enable rather than just a simple #pragma warning disable nullable.
    // Razor pages seem to try to compile this library rather than just use the already-built dll, which leads to some annoying compiler warnings. So just part of necessary clunkiness.
    [Serializable]
    public class BleDeviceDiscoverySettings : DeviceDiscoverySettings
    {
        /// <summary>
        /// Default scan window in milliseconds, used both by the parameterless constructor and as
        /// the DiscoveryDuration getter fallback, so both give 2 seconds.
        /// </summary>
        private const int DefaultDiscoveryDurationMs = 2000;
        /// <summary>
        /// Default signal strength threshold, used by the parameterless constructor and as the
        /// SignalStrengthFilteringThreshold getter fallback.
        /// </summary>
        private const int DefaultSignalStrengthFilterThreshold = -72;
        /// <summary>
        /// Public company identifier for manufacturer-specific advertisement data; nothing in this
        /// class assigns it, so callers must pass it in themselves.
        /// </summary>
        public const ushort ZenrovioManufacturerSpecificAdvertisementCompanyId = 0xBA;

        /// <summary>
        /// Only the filter set that matches identifierFilterMode is required; the other two may be
        /// null and are stored as given.
        /// </summary>
        public BleDeviceDiscoverySettings(TimeSpan discoveryDuration, bool passiveDiscovery, bool endOnFirstResult, int? signalStrengthFilterThreshold, ushort? manufacturerSpecificAdvertisementDataCompanyId, bool excludePreviouslyBondedDevicesFromCompanyIdFilter, BleIdentifierFilterOption identifierFilterMode, bool onlyReportUniqueDevicesOnce = false, HashSet<DeviceAddress>? deviceAddressFilterSet = null, HashSet<IReadOnlyCollection<byte>?>? identityResolvingKeyFilterSet = null, HashSet<IOpaqueBleDeviceIdentifier?>? opaqueIdentifierFilterSet = null, ushort? requireCompanyIdIfExtendedAdvertisementsIncludeManufacturerData = null)
        {
            // Whitelist and blacklist by address both need an address set; for example,
            // DiscoverWhitelistedDeviceAddresses with a null set throws ArgumentNullException
            // before any setting is written.
            if (identifierFilterMode == BleIdentifierFilterOption.DiscoverWhitelistedDeviceAddresses || identifierFilterMode == BleIdentifierFilterOption.FilterBlacklistedDeviceAddresses)
            {
                if (deviceAddressFilterSet == null)
                    throw new ArgumentNullException(nameof(deviceAddressFilterSet));
            }

            // The same rule applies to the identity resolving key modes.
            if (identifierFilterMode == BleIdentifierFilterOption.DiscoverWhitelistedDevicesByIdentityResolvingKey || identifierFilterMode == BleIdentifierFilterOption.FilterBlacklistedDevicesByIdentityResolvingKey)
            {
                if (identityResolvingKeyFilterSet == null)
                    throw new ArgumentNullException(nameof(identityResolvingKeyFilterSet));
            }

            // The same rule applies to the opaque identifier modes.
            if (identifierFilterMode == BleIdentifierFilterOption.DiscoverWhitelistedDevicesByOpaqueDeviceIdentifier || identifierFilterMode == BleIdentifierFilterOption.FilterBlacklistedDevicesByOpaqueIdentifier)
            {
                if (opaqueIdentifierFilterSet == null)
                    throw new ArgumentNullException(nameof(opaqueIdentifierFilterSet));
            }

            // EnableAnySpecialWorkaroundsForProgrammerApisWhichRestrictBondKeyAccess is not
            // written here, so it keeps its getter fallback.
            DiscoveryDuration = discoveryDuration;
            PassiveDiscovery = passiveDiscovery;
            FilterByDeviceIdentifierOption = identifierFilterMode;
            DeviceAddressFilterSet = deviceAddressFilterSet;
            IdentityResolvingKeyFilterSet = identityResolvingKeyFilterSet;
            EndDiscoveryOnFirstResult = endOnFirstResult;
            SignalStrengthFilteringThreshold = signalStrengthFilterThreshold;
            ManufacturerSpecificAdvertisementDataCompanyId = manufacturerSpecificAdvertisementDataCompanyId;
            OnlyReportUniqueDevicesOnce = onlyReportUniqueDevicesOnce;
            ExcludePreviouslyBondedDevicesFromCompanyIdFilter = excludePreviouslyBondedDevicesFromCompanyIdFilter;
            OpaqueIdentifierFilterSet = opaqueIdentifierFilterSet;
            RequireCompanyIdIfExtendedAdvertisementsIncludeManufacturerData = requireCompanyIdIfExtendedAdvertisementsIncludeManufacturerData;
        }

        /// <summary>
        /// Defaults are a 2-second active scan that does not stop on the first result, a -72
        /// threshold, no company filter, previously bonded devices excluded from that filter and no
        /// identifier filtering, so no filter set is needed.
        /// </summary>
        public BleDeviceDiscoverySettings() : this(TimeSpan.FromMilliseconds(DefaultDiscoveryDurationMs), false, false, DefaultSignalStrengthFilterThreshold, null, true, BleIdentifierFilterOption.NoIdentifierFiltering, false, null, null, null) { }

        /// <summary>
        /// All state lives in the base class settings store, so the base constructor restores
        /// everything and this class reads nothing extra.
        /// </summary>
        protected BleDeviceDiscoverySettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Each setting is written through the indexer under a key equal to its property name and
        /// read back with GetSetting, passing the fallback shown.
        /// </summary>
        public bool ExcludePreviouslyBondedDevicesFromCompanyIdFilter { get => this.GetSetting("ExcludePreviouslyBondedDevicesFromCompanyIdFilter", false); set => this["ExcludePreviouslyBondedDevicesFromCompanyIdFilter"] = value; }
        public BleIdentifierFilterOption FilterByDeviceIdentifierOption { get => this.GetSetting("FilterByDeviceIdentifierOption", BleIdentifierFilterOption.NoIdentifierFiltering); set => this["FilterByDeviceIdentifierOption"] = value; }
        public bool EndDiscoveryOnFirstResult { get => this.GetSetting("EndDiscoveryOnFirstResult", false); set => this["EndDiscoveryOnFirstResult"] = value; }
        public TimeSpan DiscoveryDuration { get => this.GetSetting("DiscoveryDuration", TimeSpan.FromMilliseconds(DefaultDiscoveryDurationMs)); set => this["DiscoveryDuration"] = value; }
        public bool OnlyReportUniqueDevicesOnce { get => this.GetSetting("OnlyReportUniqueDevicesOnce", false); set => this["OnlyReportUniqueDevicesOnce"] = value; }
        public bool PassiveDiscovery { get => this.GetSetting("PassiveDiscovery", false); set => this["PassiveDiscovery"] = value; }

        // Have to use null annotations because serializing and deserializing these still creates a default set, even if one is not supplied.
        public HashSet<DeviceAddress>? DeviceAddressFilterSet { get => this.GetSetting<HashSet<DeviceAddress>?>("DeviceAddressFilterSet"); set => this["DeviceAddressFilterSet"] = value; }
        public HashSet<IOpaqueBleDeviceIdentifier?>? OpaqueIdentifierFilterSet { get => this.GetSetting<HashSet<IOpaqueBleDeviceIdentifier?>?>("OpaqueIdentifierFilterSet"); set => this["OpaqueIdentifierFilterSet"] = value; }
        public HashSet<IReadOnlyCollection<byte>?>? IdentityResolvingKeyFilterSet { get => this.GetSetting<HashSet<IReadOnlyCollection<byte>?>?>("IdentityResolvingKeyFilterSet"); set => this["IdentityResolvingKeyFilterSet"] = value; }
        public int? SignalStrengthFilteringThreshold { get => this.GetSetting<int?>("SignalStrengthFilteringThreshold", DefaultSignalStrengthFilterThreshold); set => this["SignalStrengthFilteringThreshold"] = value; }
        public ushort? ManufacturerSpecificAdvertisementDataCompanyId { get => this.GetSetting<ushort?>("ManufacturerSpecificAdvertisementDataCompanyId", null); set => this["ManufacturerSpecificAdvertisementDataCompanyId"] = value; }
        /// <summary>
        /// Kept apart from ManufacturerSpecificAdvertisementDataCompanyId; both fall back to null
        /// when unset.
        /// </summary>
        public ushort? RequireCompanyIdIfExtendedAdvertisementsIncludeManufacturerData { get => this.GetSetting<ushort?>("RequireCompanyIdIfExtendedAdvertisementsIncludeManufacturerData", null); set => this["RequireCompanyIdIfExtendedAdvertisementsIncludeManufacturerData"] = value; }
        /// <summary>
        /// Unlike the other flags, this one falls back to true, and no constructor writes it, so it
        /// stays on until a caller sets it to false.
        /// </summary>
        public bool EnableAnySpecialWorkaroundsForProgrammerApisWhichRestrictBondKeyAccess { get => this.GetSetting("EnableAnySpecialWorkaroundsForProgrammerApisWhichRestrictBondKeyAccess", true); set => this["EnableAnySpecialWorkaroundsForProgrammerApisWhichRestrictBondKeyAccess"] = value; }
        
    }
}
