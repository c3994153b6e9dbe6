/*
 * Keeps an in-memory store of BLE device identities keyed by identity address, with a second cache
 * that maps resolvable private (random) addresses to the stored record they resolved to, or to
 * null when no stored key resolved them. Adding methods write into the store and re-point matching
 * cache entries. TryGetValue reads the store directly for identity addresses, and for random
 * addresses either reuses the cache or tests each stored IRK through the address resolver.
 * Eviction helpers trim both structures. One lock guards the store and the cache. The two events
 * are raised after that lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.ProgrammerSDK.BLE.Framework
{
    using Common.Extensions.System;
    using FCP.Programmers.Connection;
    using FCP.Programmers.Connection.SecurityManager;

    /// <summary>
    /// Records added through AddOrUpdateKnownValidDeviceIdentity are marked confirmed. Records
    /// added through TryAddOrGetExisting stay unconfirmed until a confirming add replaces or
    /// confirms them.
    /// </summary>
    public class BleProgrammerIdentityDictionary : IBleProgrammerIdentityDictionary
    {
        #region Private data members
        /// <summary>
        /// Guards both _identityStore and _cacheOfRecentlyTestedRandomAddresses; every method that
        /// touches either dictionary takes it.
        /// </summary>
        private readonly object _storeAccessLock = new object();

        private readonly IResolvablePrivateAddressResolver _addressResolutionProvider;

        /// <summary>
        /// A cached random address touched within this window (20 seconds) is kept as an unresolved
        /// entry, rather than dropped, when its identity is removed from the store.
        /// </summary>
        private readonly TimeSpan _recentlyQueriedThreshold;

        private const int IdealMaximumCountOfRecentlyReferencedRandomAddressCache = 64;
        /// <summary>
        /// A soft limit: the cache is pruned only when it grows past this count, and it can stay
        /// larger if all of its entries are recent.
        /// </summary>
        private readonly int _idealMaximumCountOfRecentlyReferencedRandomAddressCache;

        /// <summary>
        /// Cache entries whose timestamp is older than now minus this span are removed once the
        /// cache is over its soft limit.
        /// </summary>
        private readonly TimeSpan _randomAddressesLastReferencedDurationRemovalThreshold;

        /// <summary>
        /// Keyed by identity address. The constant sets only the initial capacity here, not a
        /// limit.
        /// </summary>
        private readonly Dictionary<DeviceAddress, BleDeviceIdentityStoreRecord> _identityStore = new Dictionary<DeviceAddress, BleDeviceIdentityStoreRecord>(IdealMaximumCountOfRecentlyReferencedRandomAddressCache);

        private const int ArbitraryMaximumStoreCapacity = 2048;
        private const int CountOfRecordsToClearWhenStoreIsAtCapacity = 128;

        /// <summary>
        /// Once the store holds this many records, adding a new key first evicts confirmed records
        /// and throws if none can be evicted.
        /// </summary>
        private readonly int _maximumStoreCapacity;
        private readonly int _countOfRecordsToClearWhenAtCapacity;

        /// <summary>
        /// Maps a random address to when it was last looked up or re-pointed, and to the record it
        /// resolved to. A null record caches a failed resolution so later lookups skip IRK testing.
        /// </summary>
        private readonly Dictionary<DeviceAddress, (DateTimeOffset, BleDeviceIdentityStoreRecord)> _cacheOfRecentlyTestedRandomAddresses 
            = new Dictionary<DeviceAddress, (DateTimeOffset, BleDeviceIdentityStoreRecord)>(32);

        /// <summary>
        /// Invoked only by RemoveDeviceIdentityAsync. Dispose sets it to null, after which that
        /// method completes without calling anything.
        /// </summary>
        private Func<IBleDeviceIdentity, Task> _modifyOrClearResolvingListCallbackAsync;
        #endregion

        #region Public events
        /// <summary>
        /// The bool is true when a confirming add replaced a different identity, and false when an
        /// unconfirmed record whose keys the peripheral rejected was removed.
        /// </summary>
        public event EventHandler<(IBleDeviceIdentity, bool)> DeviceIdentityReplacedOrInvalidated;

        /// <summary>
        /// Raised synchronously on the caller's thread after each successful TryAddOrGetExisting
        /// that writes a record.
        /// </summary>
        public event EventHandler<IBleDeviceIdentity> ApplicationAddedDeviceIdentity;

        #endregion // Public events

        #region Constructor

        public BleProgrammerIdentityDictionary(int maximumStoreCapacity = ArbitraryMaximumStoreCapacity, 
                                               int countOfRecordsToClearWhenAtCapacity = CountOfRecordsToClearWhenStoreIsAtCapacity, 
                                               IResolvablePrivateAddressResolver addressResolutionProviderOverride = null,
                                               Func<IBleDeviceIdentity, Task> modifyOrClearResolvingListCallbackAsync = null,
                                               TimeSpan? startRemovingRandomAddressesLastReferencedThisDurationAgoWhenFull = null,
                                               int idealLargestCountOfCachedRandomAddressResolutionResults = IdealMaximumCountOfRecentlyReferencedRandomAddressCache)
        {
            // Both counts reject negatives. A clear count of zero makes a full store throw,
            // because no record can ever be evicted.
            _maximumStoreCapacity = maximumStoreCapacity.ThrowIfNegative(nameof(maximumStoreCapacity));
            _countOfRecordsToClearWhenAtCapacity = countOfRecordsToClearWhenAtCapacity.ThrowIfNegative(nameof(countOfRecordsToClearWhenAtCapacity));
            _addressResolutionProvider = addressResolutionProviderOverride ?? new ResolvablePrivateAddressResolver();

            _modifyOrClearResolvingListCallbackAsync = modifyOrClearResolvingListCallbackAsync;

            // With the 60-second default, RemoveIdentityFromStoreAndUpdateRandomAddressCache
            // backdates kept entries by 60/6 = 10 seconds.
            _randomAddressesLastReferencedDurationRemovalThreshold = startRemovingRandomAddressesLastReferencedThisDurationAgoWhenFull ?? TimeSpan.FromSeconds(60);

            _idealMaximumCountOfRecentlyReferencedRandomAddressCache = idealLargestCountOfCachedRandomAddressResolutionResults;

            _recentlyQueriedThreshold = TimeSpan.FromSeconds(20);
        }
        #endregion // Constructor

        #region Public methods

        public void AddOrUpdateKnownValidDeviceIdentity(IBleDeviceIdentity newBleDeviceIdentity)
        {
            // Dereferences IdentityAddress.Value without checking it, so an identity with no
            // address fails here rather than through the argument checks used in
            // TryAddOrGetExisting.
            newBleDeviceIdentity.ThrowIfNull(nameof(newBleDeviceIdentity));

            var newIdentityDoesNotMatchOldEntry = false;

            lock (_storeAccessLock)
            {
                // An identical existing identity is only confirmed and touched. A different one is
                // overwritten below, and the replacement event is raised once the lock is
                // released.
                if (_identityStore.TryGetValue(newBleDeviceIdentity.IdentityAddress!.Value, out var existingRecord))
                {
                    if (!existingRecord.DeviceIdentity.Equals(newBleDeviceIdentity))
                    {
                        newIdentityDoesNotMatchOldEntry = true;
                    }
                    else
                    {
                        existingRecord.BondKeysConfirmedAsValid = true;
                        existingRecord.LastAccessTimestamp = DateTimeOffset.UtcNow;
                        return;
                    }
                }
                else
                {
                    // Space is made only for a new key. Overwriting an existing key keeps the
                    // count unchanged.
                    CheckIfStoreIsAtCapacityAndAttemptToMakeSpaceIfRequired();
                }

                _identityStore[newBleDeviceIdentity.IdentityAddress!.Value] = 
                        new BleDeviceIdentityStoreRecord(newBleDeviceIdentity, true);
    
                if (!newBleDeviceIdentity.IdentityResolvingKey.GetIsIrkNullOrZero())
                {
                    // For a brand-new key, only cached addresses that no stored key resolved are
                    // retested. When replacing, entries that point at the same device are retested
                    // too, so they can move to the new record.
                    var matchingRandomAddressCacheEntries 
                            = !newIdentityDoesNotMatchOldEntry
                                ? _cacheOfRecentlyTestedRandomAddresses.Where(x => x.Value.Item2 == null).ToList()
                                : _cacheOfRecentlyTestedRandomAddresses.Where(x => x.Value.Item2 == null || x.Value.Item2.IsOtherDeviceIdentityAssociatedWithTheSameDevice(newBleDeviceIdentity)).ToList();
    
                    foreach (var matchingRandomAddressCacheEntry in matchingRandomAddressCacheEntries)
                    {
                        var cachedRandomAddress = matchingRandomAddressCacheEntry.Key;

                        // Only entries that resolve under the new IRK are re-pointed. Entries that
                        // do not resolve keep whatever record they already reference.
                        if (_addressResolutionProvider.IsPrivateAddressKnownForKey(cachedRandomAddress, newBleDeviceIdentity.IdentityResolvingKey!))
                        {
                            _cacheOfRecentlyTestedRandomAddresses[cachedRandomAddress] 
                                    = (DateTimeOffset.UtcNow, _identityStore[newBleDeviceIdentity.IdentityAddress!.Value]);
                        }
                    }
                }
            }
    
            if (newIdentityDoesNotMatchOldEntry)
            {
                // Raised on the thread pool, outside the lock, so handlers run without holding the
                // store lock.
                Task.Run(() => DeviceIdentityReplacedOrInvalidated?.Invoke(this, (newBleDeviceIdentity, true)));
            }
        }

        /// <summary>
        /// Evicts every record that no confirming add has validated, together with the cache
        /// entries tied to it.
        /// </summary>
        public void ClearUnusedDeviceIdentities()
        {
            lock (_storeAccessLock)
            {
                foreach (var unusedIdentityAndKey in _identityStore.Where(kvp => !kvp.Value.BondKeysConfirmedAsValid).ToList())
                {
                    RemoveIdentityFromStoreAndUpdateRandomAddressCache(unusedIdentityAndKey.Key, unusedIdentityAndKey.Value);
                }
            }
        }

        /// <summary>
        /// Returns true when the identity was stored or an identical one already exists. It returns
        /// false only when a different, confirmed identity holds the same address, and then sets
        /// existingIdentity to that identity.
        /// </summary>
        public bool TryAddOrGetExisting(IBleDeviceIdentity identityToAdd, out IBleDeviceIdentity existingIdentity)
        {
            existingIdentity = null;

            identityToAdd.ThrowIfNull(nameof(identityToAdd));
            identityToAdd.IdentityAddress.ThrowIfHasNoValue(nameof(identityToAdd));

            var newIdentityDoesNotMatchOldEntry = false;

            lock (_storeAccessLock)
            {
                if (_identityStore.TryGetValue(identityToAdd.IdentityAddress!.Value, out var existingRecord))
                {
                    if (existingRecord.DeviceIdentity.Equals(identityToAdd))
                    {
                        existingRecord.LastAccessTimestamp = DateTimeOffset.UtcNow;
                        // No event is raised on this path, because the method returns before
                        // reaching it.
                        return true; // Return true (success) but not not add the already-existing identical item.
                    }

                    // A confirmed record is never overwritten here. Only
                    // AddOrUpdateKnownValidDeviceIdentity can replace it.
                    if (existingRecord.BondKeysConfirmedAsValid)
                    {
                        existingRecord.LastAccessTimestamp = DateTimeOffset.UtcNow;
                        existingIdentity = existingRecord.DeviceIdentity;
                        return false; // PROBLEM: The identity already exists, but not is different to the currently cached one and has already been validated by the peripheral.
                    }

                    // When the incoming identity lacks an IRK but its address resolves under the
                    // stored IRK, the stored IRK is carried into the new identity so
                    // random-address resolution keeps working after the overwrite.
                    if (!existingRecord.DeviceIdentity.IdentityResolvingKey.GetIsIrkNullOrZero() && identityToAdd.IdentityResolvingKey.GetIsIrkNullOrZero())
                    {
                        if (identityToAdd.OpaqueBleDeviceIdentifier?.Type == OpaqueBleDeviceIdentifierType.NonPublicAddress 
                         && identityToAdd.IdentityAddress?.IsPrivateAddressKnownForKey(existingRecord.DeviceIdentity.IdentityResolvingKey) == true)
                        {
                            identityToAdd = new BleDeviceIdentity(identityToAdd.IdentityAddress, 
                                                                  existingRecord.DeviceIdentity.IdentityResolvingKey, 
                                                                  identityToAdd.PeripheralBondKeys, 
                                                                  identityToAdd.OpaqueBleDeviceIdentifier);
                        }
                    }

                    // Despite its name, the flag becomes true when the stored and incoming IRKs
                    // are byte-for-byte equal, which selects the cheaper re-pointing path below.
                    if (!newIdentityDoesNotMatchOldEntry && identityToAdd.IdentityResolvingKey != null)
                    {
                        if (existingRecord.DeviceIdentity?.IdentityResolvingKey?.SequenceEqual(identityToAdd.IdentityResolvingKey) == true)
                        {
                            newIdentityDoesNotMatchOldEntry = true;
                        }
                    }
                }
                else
                {
                    CheckIfStoreIsAtCapacityAndAttemptToMakeSpaceIfRequired();
                }

                // Written unconfirmed, which replaces any unconfirmed record under the same
                // address.
                var newIdentity = new BleDeviceIdentityStoreRecord(identityToAdd, false);

                _identityStore[identityToAdd.IdentityAddress!.Value] = newIdentity;

                if (!identityToAdd.IdentityResolvingKey.GetIsIrkNullOrZero())
                {
                    // With the same IRK, cache entries whose record holds that IRK are moved to
                    // the new record without resolving anything. Otherwise every cached address,
                    // including ones that resolved to other records, is tested against the new
                    // IRK.
                    var matchingRandomAddressCacheEntries 
                            = newIdentityDoesNotMatchOldEntry
                                ? _cacheOfRecentlyTestedRandomAddresses.Where(x => x.Value.Item2?.DeviceIdentity?.IdentityResolvingKey?.SequenceEqual(newIdentity.DeviceIdentity.IdentityResolvingKey) == true).ToList()
                                : _cacheOfRecentlyTestedRandomAddresses.Where(x => _addressResolutionProvider.IsPrivateAddressKnownForKey(x.Key, identityToAdd.IdentityResolvingKey!)).ToList();
    
                    foreach (var matchingRandomAddressCacheEntry in matchingRandomAddressCacheEntries)
                    {
                        var cachedRandomAddress = matchingRandomAddressCacheEntry.Key;

                        _cacheOfRecentlyTestedRandomAddresses[cachedRandomAddress] 
                                = (DateTimeOffset.UtcNow, newIdentity);
                    }
                }
            }
    
            // Raised outside the lock. The identity passed may be the rebuilt one that carries the
            // stored IRK.
            ApplicationAddedDeviceIdentity?.Invoke(this, identityToAdd);
            return true;
        }

        /// <summary>
        /// Identity addresses are looked up directly. Random addresses go through the cache first,
        /// and only a cache miss scans the store's IRKs. A miss is cached as null, so the same
        /// unresolved address returns false without rescanning until the entry is pruned or
        /// re-pointed.
        /// </summary>
        public bool TryGetValue(DeviceAddress bleDeviceAddress, 
                                bool isResolvablePrivateAddress,
                                out IBleDeviceIdentity storedBleDeviceIdentity)
        {
            storedBleDeviceIdentity = null;

            BleDeviceIdentityStoreRecord record = null;
            var irkMatchFound = false;
            var dictionaryNeedsPruning = false;
            var timestampDidNotAlreadyExist = false;

            lock (_storeAccessLock)
            {
                if (!isResolvablePrivateAddress)
                {
                    _identityStore.TryGetValue(bleDeviceAddress, out record);
                }
                else
                {
                    // The flag is true when the address is already cached, whatever its name
                    // suggests.
                    timestampDidNotAlreadyExist = _cacheOfRecentlyTestedRandomAddresses.TryGetValue(bleDeviceAddress, out var recordTimestampPair);
            
                    if (!timestampDidNotAlreadyExist)
                    {
                        // Stops at the first stored IRK that resolves the address. Records with a
                        // null or zero IRK are skipped.
                        foreach (var entry in _identityStore)
                        {
                            if (!(entry.Value.DeviceIdentity?.IdentityResolvingKey?.GetIsIrkNullOrZero() ?? true))
                            {
                                if (_addressResolutionProvider.IsPrivateAddressKnownForKey(bleDeviceAddress, entry.Value.DeviceIdentity.IdentityResolvingKey))
                                {
                                    record = entry.Value;
                                    irkMatchFound = true;
                                    break;
                                }
                            }
                        }

                        // If the device address couldn't be resolved then store it in the cache so we can skip the task of IRK resolution if the phone tries to connect with it again.
                        if (!irkMatchFound)
                        {
                            _cacheOfRecentlyTestedRandomAddresses[bleDeviceAddress] = (DateTimeOffset.UtcNow, null);
                            dictionaryNeedsPruning = true;
                        }
                    }
                    else
                    {
                        // A cache hit can hold null. That returns false and only refreshes the
                        // entry's timestamp.
                        record = recordTimestampPair.Item2;
                        _cacheOfRecentlyTestedRandomAddresses[bleDeviceAddress] = (DateTimeOffset.UtcNow, record);
                    }
                }

                if (record != null)
                {
                    record.LastAccessTimestamp = DateTimeOffset.UtcNow;

                    // irkMatchFound is set only on a cache miss, so the assignment below always
                    // asks for pruning after a fresh resolution is cached.
                    if (irkMatchFound)
                    {
                        _cacheOfRecentlyTestedRandomAddresses[bleDeviceAddress] = (record.LastAccessTimestamp, record);
                        dictionaryNeedsPruning = !timestampDidNotAlreadyExist;
                    }
                }

                if (dictionaryNeedsPruning)
                {
                    // Pruning runs only after a new cache entry is written, not on plain cache
                    // hits.
                    RemoveCachedRandomAddressesLastQueriedThisDurationAgoIfCacheIsFull(_randomAddressesLastReferencedDurationRemovalThreshold);
                }
            }

            storedBleDeviceIdentity = record?.DeviceIdentity;

            return storedBleDeviceIdentity != null;
        }

        /// <summary>
        /// Removes nothing from the store itself. It looks up the identity by identity address and
        /// hands it to the callback, and does nothing when the address is unknown.
        /// </summary>
        public async Task RemoveDeviceIdentityAsync(DeviceAddress identityAddress)
        {
            if (TryGetValue(identityAddress, false, out var identityToRemove))
            {
                await (_modifyOrClearResolvingListCallbackAsync?.Invoke(identityToRemove) ?? Task.CompletedTask).ConfigureAwait(false);
            }
        }
            
        /// <summary>
        /// Removes the record under identityAddress and updates the cache entries tied to it. It
        /// raises the invalidation event only when an unconfirmed record existed and
        /// keysRejectedByPeripheral is true.
        /// </summary>
        public void RemoveDeviceIdentityFromStore(DeviceAddress identityAddress, bool keysRejectedByPeripheral)
        {
            var keysInStoreWereValid = false;
            BleDeviceIdentityStoreRecord existingRecord = null;

            lock (_storeAccessLock)
            {
                if (_identityStore.TryGetValue(identityAddress, out existingRecord))
                {
                    keysInStoreWereValid = !existingRecord.BondKeysConfirmedAsValid && keysRejectedByPeripheral;
                }

                // Called even when no record was found, in which case a null record is passed on.
                RemoveIdentityFromStoreAndUpdateRandomAddressCache(identityAddress, existingRecord);
            }

            if (keysInStoreWereValid)
            {
                Task.Run(() => DeviceIdentityReplacedOrInvalidated?.Invoke(this, (existingRecord.DeviceIdentity, false)));
            }
        }
        #endregion // Public methods

        #region Private methods

        /// <summary>
        /// Runs under the caller's lock before a new key is added. With the defaults, a store
        /// holding 2048 records drops its 128 least recently accessed confirmed records.
        /// Unconfirmed records are never evicted here, so a store full of them throws.
        /// </summary>
        private void CheckIfStoreIsAtCapacityAndAttemptToMakeSpaceIfRequired()
        {
            if (_identityStore.Count >= _maximumStoreCapacity)
            {
                if (RemoveOldestValidKeysFromStore() == 0)
                {
                    throw new InvalidOperationException($"The BLE device identity store is at its maximum capacity of {_maximumStoreCapacity} unconfirmed identities.");
                }
            }

            RemoveCachedRandomAddressesLastQueriedThisDurationAgoIfCacheIsFull(_randomAddressesLastReferencedDurationRemovalThreshold);
        }

        /// <summary>
        /// Takes confirmed records in order of oldest LastAccessTimestamp, up to
        /// _countOfRecordsToClearWhenAtCapacity, and returns how many were removed.
        /// </summary>
        private int RemoveOldestValidKeysFromStore()
        {
            var keysToRemove = _identityStore.Where(kvp => kvp.Value.BondKeysConfirmedAsValid)
                                             .OrderBy(kvp => kvp.Value.LastAccessTimestamp)
                                             .Take(_countOfRecordsToClearWhenAtCapacity).ToList();

            foreach (var existingRecord in keysToRemove)
            {
                RemoveIdentityFromStoreAndUpdateRandomAddressCache(existingRecord.Key, existingRecord.Value);
            }

            return keysToRemove.Count();
        }

        /// <summary>
        /// Example with the defaults: the cache has 65 entries, which is more than 64, and the
        /// cutoff is now minus 60 seconds. Every entry last touched before that cutoff is removed,
        /// except excludeThisAddress.
        /// </summary>
        private void RemoveCachedRandomAddressesLastQueriedThisDurationAgoIfCacheIsFull(TimeSpan removeDurationFromUtcNow, DeviceAddress? excludeThisAddress = null)
        {
            if (_cacheOfRecentlyTestedRandomAddresses.Count > _idealMaximumCountOfRecentlyReferencedRandomAddressCache)
            {
                var cutoffForOldestCachedRandomAddress = DateTimeOffset.UtcNow.Add(-removeDurationFromUtcNow);

                foreach (var oldestEntry in _cacheOfRecentlyTestedRandomAddresses.Where(x => x.Value.Item1 < cutoffForOldestCachedRandomAddress 
                                                                                          && (!excludeThisAddress.HasValue || !excludeThisAddress.Value.Equals(x.Key))).ToList())
                {
                    _cacheOfRecentlyTestedRandomAddresses.Remove(oldestEntry.Key);
                }
            }
        }

        /// <summary>
        /// Recently queried addresses (within 20 seconds) are kept as unresolved entries backdated
        /// by a sixth of the removal threshold, so pruning drops them sooner. Older addresses are
        /// removed outright.
        /// </summary>
        private void RemoveIdentityFromStoreAndUpdateRandomAddressCache(DeviceAddress storedIdentityKey, BleDeviceIdentityStoreRecord recordToRemove)
        {
            _identityStore.Remove(storedIdentityKey);

            var randomAddresses = GetCachedRandomAddressesAssociatedWithIdentity(recordToRemove);

            var startRemovingRandomAddressesCachedThisDurationAgoWhenAssociatedDeviceIdentityIsRemovedFromStore = TimeSpan.FromMilliseconds(_randomAddressesLastReferencedDurationRemovalThreshold.TotalMilliseconds/6);

            foreach (var (setTimestampToFitInCleanupWindow, randomAddress) in randomAddresses)
            {
                RemoveCachedRandomAddressOrSetCachedIdentityToNull(randomAddress, !setTimestampToFitInCleanupWindow, startRemovingRandomAddressesCachedThisDurationAgoWhenAssociatedDeviceIdentityIsRemovedFromStore);
            }
        }

        /// <summary>
        /// Entries with a null record are never returned. Each returned bool is true when the entry
        /// was touched within _recentlyQueriedThreshold.
        /// </summary>
        private IReadOnlyCollection<(bool, DeviceAddress)> GetCachedRandomAddressesAssociatedWithIdentity(BleDeviceIdentityStoreRecord record)
        {
            return _cacheOfRecentlyTestedRandomAddresses.Where(x => x.Value.Item2?.IsOtherDeviceIdentityAssociatedWithTheSameDevice(record) ?? false)
                                                        .Select(x => (x.Value.Item1 >= DateTimeOffset.UtcNow.Add(-_recentlyQueriedThreshold), x.Key)).AsReadOnlyCollection();
        }

        /// <summary>
        /// When kept, the entry loses its record, so later lookups of that address return false
        /// instead of the removed identity.
        /// </summary>
        private void RemoveCachedRandomAddressOrSetCachedIdentityToNull(DeviceAddress randomAddress, bool removeFromCache = true, TimeSpan? lastAccessedTimestampOffset = null)
        {
            if (!removeFromCache)
            {
                var newLastAccessedTime = DateTimeOffset.UtcNow;

                if (lastAccessedTimestampOffset.HasValue)
                {
                    newLastAccessedTime -= lastAccessedTimestampOffset.Value;
                }

                _cacheOfRecentlyTestedRandomAddresses[randomAddress] = (newLastAccessedTime, null);
            }
            else
            {
                _cacheOfRecentlyTestedRandomAddresses.Remove(randomAddress);
            }
        }
        #endregion // Private methods
        #region Dispose

        /// <summary>
        /// Clears only the callback. Both dictionaries and the event subscribers are left in place.
        /// </summary>
        public void Dispose()
        {
            _modifyOrClearResolvingListCallbackAsync = null;
        }
        #endregion // Dispose
    }
}
