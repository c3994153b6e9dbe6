using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.Programmers.Connection.Discovery {
    /// <summary>
    /// Decides per advertisement whether a device is kept during discovery, applying the company
    /// id, identity resolving key, address and signal strength filters. Address and identity
    /// resolving key filtering are mutually exclusive; address filtering wins when both could
    /// apply.
    /// </summary>
    public sealed class BleDiscoveryAdvertisementFilter : IBleAdvertisementFilter {
        /// <summary>
        /// One past the largest ushort, so it can never equal a real company id and marks an
        /// advertisement slot with no usable company id.
        /// </summary>
        public const int InvalidCompanyIdMagicNumber = 65536;

        private readonly BleDeviceDiscoverySettings _settings;
        private readonly IBleDeviceIdentityStore? _identityStore;
        private readonly bool _programmerHasLimitedBondKeyAccess;
        /// <summary>
        /// Keyed by the advertising address, not the identity address. Once an entry is
        /// disqualified it stays disqualified, because every update ORs the disqualified flag in.
        /// </summary>
        private readonly ConcurrentDictionary<DeviceAddress /* advertising device address */, DeviceAdvertisementFilterStatus> _resolutionStatusCache = new ConcurrentDictionary<DeviceAddress, DeviceAdvertisementFilterStatus>();
        private readonly bool _filteringByAddress;
        private readonly bool _filteringByIdentityResolvingKey;
        private readonly ushort? _manufacturerCompanyId;
        private readonly HashSet<DeviceAddress>? _copyOfDeviceAddressFilterSet;
        // HashCode of an IRK -> a copy of that IRK (IRKs passed to the constructor)
        private readonly Dictionary<int, IReadOnlyCollection<byte>>? _copyOfIdentityResolvingKeyFilterSet;

        public BleDiscoveryAdvertisementFilter(BleDeviceDiscoverySettings settings, IBleDeviceIdentityStore? identityStore, bool programmerHasLimitedBondKeyAccess) {
            this._settings = settings;
            this._identityStore = identityStore;
            this._programmerHasLimitedBondKeyAccess = programmerHasLimitedBondKeyAccess;
            this._filteringByAddress = this._settings.FilterByDeviceIdentifierOption is BleIdentifierFilterOption.FilterBlacklistedDeviceAddresses or BleIdentifierFilterOption.DiscoverWhitelistedDeviceAddresses;
            // A blocked-address filter with no addresses would block nothing, so it is turned off
            // and the shared settings object is rewritten to NoIdentifierFiltering. An empty
            // allowed list is not relaxed here and throws below instead.
            if (this._filteringByAddress && this._settings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.FilterBlacklistedDeviceAddresses && this._settings.DeviceAddressFilterSet?.Any() != true) {
                this._filteringByAddress = false;
                this._settings.FilterByDeviceIdentifierOption = BleIdentifierFilterOption.NoIdentifierFiltering;
            }
            this._manufacturerCompanyId = this._settings.ManufacturerSpecificAdvertisementDataCompanyId;
            if (this._filteringByAddress) {
                if (this._settings.DeviceAddressFilterSet?.Count > 0) {
                    // A private copy, so later edits to the settings collection don't change the
                    // constructor's lookup set.
                    this._copyOfDeviceAddressFilterSet = this._settings.DeviceAddressFilterSet.ToHashSet();
                } else {
                    throw new ArgumentOutOfRangeException(nameof(settings), "A null or zero-length collection of addresses to filter with was provided.");
                }
            }
            // Only considered when address filtering is off, so the two identifier filters never
            // run together.
            this._filteringByIdentityResolvingKey = this._filteringByAddress == false &&
                               (this._settings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.FilterBlacklistedDevicesByIdentityResolvingKey ||
                                this._settings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.DiscoverWhitelistedDevicesByIdentityResolvingKey);
            // Same relaxation as for addresses: an empty blocked key list disables the filter and
            // rewrites the settings, while an empty allowed key list throws below.
            if (this._filteringByIdentityResolvingKey && settings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.FilterBlacklistedDevicesByIdentityResolvingKey && settings.IdentityResolvingKeyFilterSet?.Any() != true) {
                this._filteringByIdentityResolvingKey = false;
                this._settings.FilterByDeviceIdentifierOption = BleIdentifierFilterOption.NoIdentifierFiltering;
            }
            if (this._filteringByIdentityResolvingKey) {
                if (this._settings.IdentityResolvingKeyFilterSet?.Count > 0) {
                    this._copyOfIdentityResolvingKeyFilterSet = new Dictionary<int, IReadOnlyCollection<byte>>(this._settings.IdentityResolvingKeyFilterSet.Count);
                    foreach (var identityResolvingKey in this._settings.IdentityResolvingKeyFilterSet) {
                        // An identity resolving key must be exactly 16 bytes; any other length
                        // rejects the whole settings object.
                        if (identityResolvingKey.Count != 16) {
                            throw new ArgumentOutOfRangeException(nameof(settings), $"An identity resolving key collection with a length of {identityResolvingKey.Count} was provided.");
                        }
                        // Keys are stored by content hash, so two equal keys collapse into one
                        // entry, and lookups compare only the hash.
                        this._copyOfIdentityResolvingKeyFilterSet[GetHashCodeOfIdentityResolvingKey(identityResolvingKey)] = identityResolvingKey.ToArray();
                    }
                } else {
                    throw new ArgumentOutOfRangeException(nameof(settings), "A null or zero-length collection of IRKs to filter with was provided.");
                }
            }
        }

        /// <summary>
        /// Returns null when the advertisement fails the manufacturer or identity resolving key
        /// filters. Address and signal strength filters are not applied here and are expected to
        /// run through the Eagerly methods.
        /// </summary>
        public IBleDiscoveryInformation? CreateDiscoveryInformationIfAdMeetsDiscoverySettings(in BleAdvertisement advertisement, IBleDeviceIdentity? identityIfAlreadyKnown = null, BleAdvertisingDeviceFilters? manualFilterChecksAlreadyPerformed = null) {
            var identity = identityIfAlreadyKnown;
            if (identity == null) {
                this._identityStore?.TryGetValue(advertisement.BleDeviceAddress.Address, advertisement.BleDeviceAddress.Type == BleDeviceAddressType.RandomResolvable, out identity);
            }
            // since we don't have bond information always check if the device had a bond
            var hasBondWithProgrammer = identity != null;
            // With limited bond key access any stored identity counts as a bond. Otherwise a bond
            // needs a long term key.
            if (!this._programmerHasLimitedBondKeyAccess) {
                // but if we do have access to bond information, we need to check if the bond is valid (has an LTK)
                hasBondWithProgrammer = identity?.PeripheralBondKeys?.LongTermKey != null;
            }

            if (!this.GetDidPassManufacturerSpecificAdDataFilter(advertisement, hasBondWithProgrammer)) {
                return null;
            }

            if (this._filteringByIdentityResolvingKey) {
                if (this.GetDidPassIdentityResolvingKeyFilter(advertisement, identity, manualFilterChecksAlreadyPerformed) == false) {
                    return null;
                }
            }

            // The record type follows the programmer's bond key access, so BondExists can be
            // answered differently for limited access.
            if (this._programmerHasLimitedBondKeyAccess) {
                return new LimitedBondKeyAccessBleDiscoveryInformation(advertisement.BleDeviceAddress.Address, advertisement.BleDeviceAddress.Type, advertisement.ReceivedSignalStrengthIndicator, advertisement.AdvertisementData, advertisement.Connectable, advertisement.Scannable, identity);
            } else {
                return new BleDiscoveryInformation(advertisement.BleDeviceAddress.Address, advertisement.BleDeviceAddress.Type, advertisement.ReceivedSignalStrengthIndicator, advertisement.AdvertisementData, advertisement.Connectable, advertisement.Scannable, identity);
            }
        }

        private bool GetDidPassIdentityResolvingKeyFilter(in BleAdvertisement ad, IBleDeviceIdentity? identity = null, BleAdvertisingDeviceFilters? programmerIdentityStoreQueriedPriorToFilterCall = null) {
            if (this._filteringByIdentityResolvingKey == false) {
                return true;
            }
            // The caller reports that it already checked the key filter, and its result is taken
            // as a pass without consulting the cache.
            if (programmerIdentityStoreQueriedPriorToFilterCall?.HasFlag(BleAdvertisingDeviceFilters.CheckedIrkFilter) == true) {
                // the filter result was already provided by the caller by querying the identity store
                return true;
            }
            var passedFilter = false;
            // A cached disqualification is final. A cached CheckedIrkFilter without
            // disqualification means an earlier pass.
            if (this._resolutionStatusCache.TryGetValue(ad.BleDeviceAddress.Address, out var existingStatus)) {
                if (existingStatus.AlreadyDisqualified) {
                    return false;
                }
                if (existingStatus.FilterStatus.HasFlag(BleAdvertisingDeviceFilters.CheckedIrkFilter)) {
                    return true;
                }
            }

            // A known key is matched by hash. Without one, only a resolvable private address can
            // be tested against each filter key. Any other address type leaves passedFilter false,
            // which fails an allowed list and passes a blocked list.
            if (identity?.IdentityResolvingKey != null) {
                // filter identity address if we have an IRK we can try to filter with
                if (this._copyOfIdentityResolvingKeyFilterSet!.ContainsKey(GetHashCodeOfIdentityResolvingKey(identity.IdentityResolvingKey))) {
                    // the device's IRK is in the filter set
                    passedFilter = true;
                } else {
                    // the device's IRK is not in the filter set
                    passedFilter = false;
                }
            } else {
                // The device's IRK is not known, so a resolvable private address is checked against each IRK in the filter set.
                if (ad.BleDeviceAddress.Type == BleDeviceAddressType.RandomResolvable) {
                    // The resolution status cache offsets the cost of this loop by caching the results of previous loops.
                    foreach (var irk in this._settings.IdentityResolvingKeyFilterSet!) {
                        if (ad.BleDeviceAddress.Address.IsPrivateAddressKnownForKey(irk)) {
                            passedFilter = true;
                            break;
                        }
                    }
                }
            }

            var flagsToSet = BleAdvertisingDeviceFilters.CheckedIdentityAddressAgainstAddressFilters | BleAdvertisingDeviceFilters.CheckedAdvertisingAddressAgainstAddressFilters | BleAdvertisingDeviceFilters.CheckedIrkFilter;
            // A match disqualifies under a blocked list and a miss disqualifies under an allowed
            // list.
            var disqualified = ((passedFilter && this._settings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.FilterBlacklistedDevicesByIdentityResolvingKey) ||
                                (passedFilter == false && this._settings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.DiscoverWhitelistedDevicesByIdentityResolvingKey));
            // The address flags are set too, so the address checks treat this device as already
            // decided.
            var status = this._resolutionStatusCache.AddOrUpdate(ad.BleDeviceAddress.Address, new DeviceAdvertisementFilterStatus(flagsToSet, disqualified), (key, value) => new DeviceAdvertisementFilterStatus(value.FilterStatus | flagsToSet, disqualified | value.AlreadyDisqualified));
            return status.AlreadyDisqualified == false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool GetDidPassManufacturerSpecificAdDataFilter(in BleAdvertisement ad, bool hasBondWithProgrammer) {
            IReadOnlyList<IBleAdvertisingData>? sections = null;
            // Company id filtering only runs here when bonded devices are exempt; a bonded device
            // skips it entirely. The non-exempt case is decided by
            // EagerlyCheckCompanyIdsFilterSpan.
            if (this._settings.ManufacturerSpecificAdvertisementDataCompanyId != null && this._settings.ExcludePreviouslyBondedDevicesFromCompanyIdFilter) {
                if (hasBondWithProgrammer) { // early out, don't need to check company id
                    return true;
                }
                var manufacturerAdSections = ad.AdvertisementData?.TryGetValue(AdvertisingDataType.ManufacturerSpecificData, out sections);
                // Passes if any manufacturer-specific section carries the configured company id.
                // No such section fails.
                return manufacturerAdSections == true && sections!.Any(x => BleAdvertisingDataExtensions.TryGetManufacturerDataCompanyId(x, out var @short) && @short == this._settings.ManufacturerSpecificAdvertisementDataCompanyId);
            }

            return true;
        }

        /// <summary>
        /// Faster eager filtering that removes extended advertisements which don't include the required company id in their manufacturer-specific ad data, then checks the company id filter.
        /// If ads are removed, the <paramref name="advertisements"/> list is modified.
        /// </summary>
        /// <param name="advertisements">The advertisements to filter.</param>
        /// <returns><see langword="true"/> if the advertisements pass the eager filters, <see langword="false"/> if they don't or no advertisements are left.</returns>
        public bool EagerlyCheckExtendedAndOrLegacyAdFiltersAndRemoveUnwantedAds(List<IBleAdvertisingData> advertisements) {
            // check if we can skip filtering as-is first

            // we can just set this as the overall filter success, since if we can skip checking the advertisements, the company id filter should immediately pass as a result of only how it interacts with the bonded devices flag
            if (this.CanSkipCheckingAds(advertisements, out var skipPassedFilter)) {
                // if filtering can be skipped, return the filter's outcome if the skip process determined it so the calling code knows externally if/how filtering was skipped and the cached result.
                return skipPassedFilter;
            }

            List<(IBleAdvertisingData Ad, int Index)>? removedAds = null;
            // Every slot starts invalid; only ads with a company id that survive removal get a
            // real value.
            var companyIds = Enumerable.Repeat(InvalidCompanyIdMagicNumber, advertisements.Count).ToArray();
            for (int adIndex = 0; adIndex < advertisements.Count; adIndex++) {
                IBleAdvertisingData? ad = advertisements[adIndex];
                if (ad.TryGetManufacturerDataCompanyId(out var adCompanyId)) {
                    // Removal only needs the required extended company id; the general company id
                    // filter is applied afterward on the collected ids.
                    if (CheckIfAdShouldBeRemoved(ad, adCompanyId, this._settings.RequireCompanyIdIfExtendedAdvertisementsIncludeManufacturerData)) {
                        if (removedAds == null) {
                            removedAds = new List<(IBleAdvertisingData Ad, int Index)>(1) { (ad, adIndex) };
                        } else {
                            removedAds.Add((ad, adIndex));
                        }

                        continue;
                    }

                    companyIds[adIndex] = adCompanyId;
                }
            }

            // Removal is deferred until after the loop so the indexes recorded in removedAds still
            // match companyIds. List.Remove finds by equality and drops the first match.
            if (removedAds != null) {
                foreach (var removalInfo in removedAds) {
                    var removedAd = removalInfo.Ad;
                    var index = removalInfo.Index;
                    // an O(n) operation that shifts the remaining elements down over the removed element
                    advertisements.Remove(removedAd);
                    companyIds[index] = InvalidCompanyIdMagicNumber;
                }

                // If every ad was removed, the device fails.
                if (advertisements.Count == 0) {
                    return false; // there's no ads left
                }
            }

            return EagerlyCheckCompanyIdsFilterSpan(companyIds);
        }

        private static bool CheckIfAdShouldBeRemoved(IBleAdvertisingData ad, ushort companyId, ushort? requiredExtendedCompanyId) {
            // the advertisement does not include the correct company id in the manufacturer-specific ad section, and is an extended advertisement to boot
            // it can be immediately removed from future filter calls
            if (ad.WasExtendedAdvertisement == true && requiredExtendedCompanyId != null
                                                    && ((companyId != requiredExtendedCompanyId.Value) || ad.AdvertisingData.Count < 3)) {
                return true;
            }

            return false;
        }

        private bool CanSkipCheckingAds(IReadOnlyList<IBleAdvertisingData> advertisements, out bool filterPassedIfSkippable) {
            filterPassedIfSkippable = false;
            // since no company id filter has been specified we don't need to evaluate the manufacturer-specific ad
            if (this._manufacturerCompanyId == null) {
                // With no company id filter, checking is skipped unless an extended-ad company id
                // is required and at least one extended ad is present.
                if (this._settings.RequireCompanyIdIfExtendedAdvertisementsIncludeManufacturerData == null || advertisements == null || advertisements.Any(x => x.WasExtendedAdvertisement == true) == false) {
                    filterPassedIfSkippable = true;
                    return true;
                }
            }
            // With no ads to inspect, the result depends only on the settings, handled by the
            // no-sections check.
            if (advertisements == null || advertisements.Count <= 0) {
                filterPassedIfSkippable = this.EagerlyCheckCompanyIdsFilterWhenNoManufacturerSpecificAdSectionsAreAvailable();
                return true;
            }

            // since we have a proper filter in place and thus access to the ad, we should attempt to filter intelligently by modifying the ad data set.
            return false;
        }

        /// <summary>
        /// Checks the company id filter against the company ids found in the manufacturer-specific ad data.
        /// </summary>
        /// <param name="companyIds"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool EagerlyCheckCompanyIdsFilterSpan(ReadOnlySpan<int> companyIds) {
            // if no filter is specified that overrides the DidPassFilter result regardless of the ad data provided
            // or if previously bonded devices are excluded from the company id filter, the result can't be decided from the ad data alone
            if (this._manufacturerCompanyId == null || this._settings.ExcludePreviouslyBondedDevicesFromCompanyIdFilter) {
                return true;
            }

            // Invalid slots hold 65536 and never match a ushort id. For example, ids {65536,
            // 0x004C} pass only a 0x004C filter.
            return companyIds.IndexOf((int)this._manufacturerCompanyId) >= 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool EagerlyCheckCompanyIdsFilterWhenNoManufacturerSpecificAdSectionsAreAvailable() {
            if (this._manufacturerCompanyId == null || this._settings.ExcludePreviouslyBondedDevicesFromCompanyIdFilter) {
                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool EagerlyCheckIfSignalStrengthThresholdFilterPasses(int signalStrength) {
            // A null threshold passes everything. Otherwise the threshold is inclusive: with -70,
            // -70 passes and -71 fails.
            return this._settings.SignalStrengthFilteringThreshold == null || signalStrength >= this._settings.SignalStrengthFilteringThreshold;
        }

        /// <summary>
        /// Performs the address filter that can check if a discovered ad passes the address filter prior to 
        /// completing a device connection or bond.
        /// The advertising address is checked first; the identity address is only looked up in the identity store when the advertising address alone can't decide the outcome.
        /// Results are cached per advertising address.
        /// </summary>
        /// <param name="deviceAddress"></param>
        /// <param name="identityIfAlreadyKnown"></param>
        public bool EagerlyCheckIfDeviceAddressFilterPasses(in BleDeviceAddress deviceAddress, IBleDeviceIdentity? identityIfAlreadyKnown = null) {
            // don't identify the device if we don't have the identity
            // only resolve identity when needed
            if (this._filteringByAddress == false) {
                return true;
            }

            // The cache is keyed by advertising address, so a resolvable address that changes gets
            // a new entry and is checked again.
            bool exists = this._resolutionStatusCache.TryGetValue(deviceAddress.Address, out var filterStatus);

            if (exists) {
                if (filterStatus.AlreadyDisqualified) {
                    return false;
                }
                // can use advertising address value for rest of function, or can avoid checking it because we have an identity address and have already checked it on a previous pass
                if (identityIfAlreadyKnown == null && filterStatus.FilterStatus.HasFlag(BleAdvertisingDeviceFilters.CheckedAdvertisingAddressAgainstAddressFilters)) {
                    // early out if in cache we've already filtered the advertising address, defer filtering the identity address until we decide to identify the device
                    return true;
                }

                if (identityIfAlreadyKnown != null && filterStatus.FilterStatus.HasFlag(BleAdvertisingDeviceFilters.CheckedIdentityAddressAgainstAddressFilters)) {
                    // early out if in cache we've already filtered the identity address
                    return true;
                }
            }

            var checkedAdvertisingAddressAgainstAddressFilters = exists && filterStatus.FilterStatus.HasFlag(BleAdvertisingDeviceFilters.CheckedAdvertisingAddressAgainstAddressFilters);
            var didAdvertisingAddressPassTheFilter = checkedAdvertisingAddressAgainstAddressFilters;
            var filterIsRunningWithWhitelistedAddresses = this._settings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.DiscoverWhitelistedDeviceAddresses;
            // Only one of the two address options can reach here, because _filteringByAddress is
            // true only for them.
            var filterIsRunningWithBlacklistedAddresses = !filterIsRunningWithWhitelistedAddresses; // only two options now

            if (checkedAdvertisingAddressAgainstAddressFilters == false) {
                // the advertising address passes if it is whitelisted, or if it is not blacklisted
                var containsAddress = this._settings.DeviceAddressFilterSet!.Contains(deviceAddress.Address);
                didAdvertisingAddressPassTheFilter = containsAddress && filterIsRunningWithWhitelistedAddresses || containsAddress == false && filterIsRunningWithBlacklistedAddresses;
                // A public address is treated as its own identity, so a failing public address is
                // disqualified without consulting the identity store.
                if (deviceAddress.Type == BleDeviceAddressType.Public && didAdvertisingAddressPassTheFilter == false) {
                    // disqualify right away if we can guarantee the device will fail the filter
                    // don't waste time querying the store for the identity address
                    this._resolutionStatusCache.AddOrUpdate(deviceAddress.Address, new DeviceAdvertisementFilterStatus(BleAdvertisingDeviceFilters.CheckedAdvertisingAddressAgainstAddressFilters, true),
                        (key, value) => new DeviceAdvertisementFilterStatus(value.FilterStatus | BleAdvertisingDeviceFilters.CheckedAdvertisingAddressAgainstAddressFilters, true));
                    return false;
                }
            }

            // With an allowed list, a listed advertising address is enough to pass, whatever the
            // identity address is.
            if (didAdvertisingAddressPassTheFilter && filterIsRunningWithWhitelistedAddresses) {
                // we can guarantee that the remote will pass the filter because we know the address passed the filter
                var status = this._resolutionStatusCache.AddOrUpdate(deviceAddress.Address, new DeviceAdvertisementFilterStatus(BleAdvertisingDeviceFilters.CheckedAdvertisingAddressAgainstAddressFilters, false),
                    (key, value) => new DeviceAdvertisementFilterStatus(value.FilterStatus | BleAdvertisingDeviceFilters.CheckedAdvertisingAddressAgainstAddressFilters, value.AlreadyDisqualified));
                return status.AlreadyDisqualified == false;
            }

            if (didAdvertisingAddressPassTheFilter == false && filterIsRunningWithBlacklistedAddresses) {
                // we can guarantee the device will fail the filter because its advertising address is blacklisted
                this._resolutionStatusCache.AddOrUpdate(deviceAddress.Address, new DeviceAdvertisementFilterStatus(BleAdvertisingDeviceFilters.CheckedAdvertisingAddressAgainstAddressFilters, true),
                    (key, value) => new DeviceAdvertisementFilterStatus(value.FilterStatus | BleAdvertisingDeviceFilters.CheckedAdvertisingAddressAgainstAddressFilters, true));
                return false;
            }

            bool didAlreadyGetIdentityWithoutQuerying = identityIfAlreadyKnown?.IdentityAddress != null;
            // we might not need to bother querying if we have an identity already...
            if (didAlreadyGetIdentityWithoutQuerying == false) {
                // attempt to check if we know the remote device's identity (address) already
                if (this._identityStore?.TryGetValue(deviceAddress.Address, deviceAddress.Type == BleDeviceAddressType.RandomResolvable, out identityIfAlreadyKnown) == true) {
                    didAlreadyGetIdentityWithoutQuerying = identityIfAlreadyKnown?.IdentityAddress != null;
                }
            }

            // Without an identity address, the advertising address result is final and cached.
            if (didAlreadyGetIdentityWithoutQuerying == false) {
                // the identity address is unknown, so the result of the advertising address filter decides the outcome
                var status = this._resolutionStatusCache.AddOrUpdate(deviceAddress.Address, new DeviceAdvertisementFilterStatus(BleAdvertisingDeviceFilters.CheckedAdvertisingAddressAgainstAddressFilters, didAdvertisingAddressPassTheFilter == false),
                    (key, value) => new DeviceAdvertisementFilterStatus(value.FilterStatus | BleAdvertisingDeviceFilters.CheckedAdvertisingAddressAgainstAddressFilters, didAdvertisingAddressPassTheFilter == false || value.AlreadyDisqualified));
                return status.AlreadyDisqualified == false;
            }

            // since we know the identity now, yield the result of the address filter of the identity address
            var containsIdentityAddress = this._settings.DeviceAddressFilterSet!.Contains(identityIfAlreadyKnown!.IdentityAddress!.Value);
            // if we know the device will fail the filter we can bail out and disqualify the device, as we know it can't pass
            if ((containsIdentityAddress && filterIsRunningWithBlacklistedAddresses) || (containsIdentityAddress == false && filterIsRunningWithWhitelistedAddresses)) {
                this._resolutionStatusCache.AddOrUpdate(deviceAddress.Address, new DeviceAdvertisementFilterStatus(BleAdvertisingDeviceFilters.CheckedIdentityAddressAgainstAddressFilters | BleAdvertisingDeviceFilters.CheckedAdvertisingAddressAgainstAddressFilters, true),
                    (key, value) => new DeviceAdvertisementFilterStatus(value.FilterStatus | BleAdvertisingDeviceFilters.CheckedAdvertisingAddressAgainstAddressFilters | BleAdvertisingDeviceFilters.CheckedIdentityAddressAgainstAddressFilters, true));
                return false;
            }

            // The passing identity path records only the advertising address flag, so a later call
            // with a known identity checks the identity address again.
            return this._resolutionStatusCache.AddOrUpdate(deviceAddress.Address, new DeviceAdvertisementFilterStatus(BleAdvertisingDeviceFilters.CheckedAdvertisingAddressAgainstAddressFilters, false),
                (key, value) => new DeviceAdvertisementFilterStatus(value.FilterStatus | BleAdvertisingDeviceFilters.CheckedAdvertisingAddressAgainstAddressFilters | BleAdvertisingDeviceFilters.CheckedAdvertisingAddressAgainstAddressFilters, value.AlreadyDisqualified)).AlreadyDisqualified == false;
        }

        /// <summary>
        /// Order-sensitive content hash. HashCode is randomly seeded per process, so these values
        /// must not be persisted or shared across processes.
        /// </summary>
        private static int GetHashCodeOfIdentityResolvingKey(IReadOnlyCollection<byte> identityResolvingKey) {
            HashCode hashCode = default;
            foreach (var element in identityResolvingKey) {
                hashCode.Add(element);
            }

            return hashCode.ToHashCode();
        }

        /// <summary>
        /// Explicit interface members forward to the public methods so both call paths share one
        /// implementation.
        /// </summary>
        bool IBleAdvertisementFilter.EagerlyCheckIfDeviceAddressFilterPasses(in BleDeviceAddress deviceAddress, IBleDeviceIdentity? identityIfAlreadyKnown) {
            return this.EagerlyCheckIfDeviceAddressFilterPasses(in deviceAddress, identityIfAlreadyKnown);
        }

        IBleDiscoveryInformation? IBleAdvertisementFilter.CreateDiscoveryInformationIfAdMeetsDiscoverySettings(in BleAdvertisement advertisement, IBleDeviceIdentity? identityIfAlreadyKnown, BleAdvertisingDeviceFilters? manualFilterChecksAlreadyPerformed) {
            return this.CreateDiscoveryInformationIfAdMeetsDiscoverySettings(in advertisement, identityIfAlreadyKnown, manualFilterChecksAlreadyPerformed);
        }
    }
}
