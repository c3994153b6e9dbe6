/*
 * Keeps an in-memory cache of which Bluegiga dongle persistent-store slots hold which bond
 * identities, and keeps the dongle and that cache in step as keys are written, erased and read
 * back. Every public operation takes one AsyncLock and then works through private helpers that
 * send commands through the transaction agent and update the slot cache. The slot-occupancy bitmap
 * key is rewritten after each key write and after erasing a reserved slot. CreateAsync builds a
 * ready instance: in managed mode it checks the bitmap key, clears the reserved slots on the
 * device and fills the cache from the store and the current connection statuses. With bond key
 * management disabled, all slots 0–7 count as reserved and the cache starts empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GetConnectionsStatusCommand = PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gap.GetConnectionStatusCommand;
using IGetConnectionsStatusCommand = PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gap.IGetConnectionsStatusCommand;
using EnableBondingCommand = PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.SecurityManager.EnableBondingCommand;
using ClearBondKeysCommand = PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.SecurityManager.ClearBondKeysCommand;
using PersistentStoreReadKeyCommand = PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.PersistentStore.PersistentStoreReadKeyCommand;
using IBleDeviceIdentity = PRINOZO.FCP.Programmers.Connection.SecurityManager.IBleDeviceIdentity;
using PersistentStoreWriteKeyCommand = PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.PersistentStore.PersistentStoreWriteKeyCommand;
using PersistentStoreEraseKeyCommand = PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.PersistentStore.PersistentStoreEraseKeyCommand;
using ConnectionStatusFlags = PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Enums.ConnectionStatusFlags;
using IBluegigaCommandTransactionAgent = PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport.IBluegigaCommandTransactionAgent;
using ExtendCategorizedLogger = PRINOZO.Common.Logging.ExtendCategorizedLogger;
using PRINOZO.Common.Logging;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Enums;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager
{
    /// <summary>
    /// When making calls to the persistent store, always assume that slot 0x06 is reserved for
    /// Noahlink bond keys and slot 0x7 is reserved for devices that had bonding disabled during a previous programming
    /// operation for backwards compatibility. That should leave 0x0 - 0x05 available for storing the bond keys of 
    /// this PC-based programmer.
    /// </summary>
    internal class BluegigaBondKeyPersistentStore : IBluegigaBondKeyPersistentStore, IReadPersistentStoreSlotContents
    {
        /// <summary>
        /// Lowest bitmap byte CreateAsync accepts from the dongle. 63 is 0x3F, bits 0–5 set, which
        /// is also the baseline the bitmap writers below start from when two slots are reserved.
        /// </summary>
        private const int MinimumExpectedSlotBitmapValue = 63;
        private readonly IReadPersistentStoreSlotContents _readStoreContentsCommand;
        private readonly IWritePersistentStoreSlotContents _writeStoreContentsCommand;
        private readonly IBluegigaCommandTransactionAgent _commandTransactionAgent;
        private readonly IGetConnectionsStatusCommand _connectionStatusCommand;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Public methods take this once and then call private helpers that don't lock. Nito's
        /// AsyncLock is not reentrant, so calling a locking public method from inside another would
        /// wait on itself.
        /// </summary>
        private readonly AsyncLock _storeLock = new AsyncLock();
        /// <summary>
        /// Queried for stored identities, slot types and the oldest slot without an active
        /// connection. Each device write or erase here is paired with a matching update so it
        /// mirrors the dongle.
        /// </summary>
        private readonly IBluegigaBondKeyPersistentStoreSlotCache _storeSlots;
        /// <summary>
        /// Switches the erase path to a plain clear command and changes how single-slot reads
        /// reconcile with the cache.
        /// </summary>
        private readonly bool _disableBondKeyManagement;
        IReadOnlyCollection<int> IBluegigaBondKeyPersistentStore.ReservedSlotIndices => _reservedSlotIndices;
        /// <summary>
        /// The static default on the next line is initialized before any instance exists, so this
        /// initializer sees it despite the textual order.
        /// </summary>
        private readonly IReadOnlyCollection<int> _reservedSlotIndices = DefaultReservedSlotIndicesForManagedBonds;
        private static readonly IReadOnlyCollection<int> DefaultReservedSlotIndicesForManagedBonds = new [] {6, 7};
        /// <summary>
        /// Rejects null dependencies. The cache starts empty, and CreateAsync is what fills it from
        /// the dongle.
        /// </summary>
        public BluegigaBondKeyPersistentStore(IBluegigaCommandTransactionAgent transactionAgent,
            IReadPersistentStoreSlotContents readStoreContentsCommand, IWritePersistentStoreSlotContents writeStoreContentsCommand,
            IGetConnectionsStatusCommand getConnectionsStatusCommand, ICategorizedLogger logger,
            bool disableBondKeyManagement = false, IReadOnlyCollection<int>? reservedBondSlots = null)
        {
            _disableBondKeyManagement = disableBondKeyManagement;
            _commandTransactionAgent = transactionAgent.ThrowIfNull(nameof(transactionAgent));
            _readStoreContentsCommand = readStoreContentsCommand.ThrowIfNull(nameof(readStoreContentsCommand));
            _writeStoreContentsCommand = writeStoreContentsCommand.ThrowIfNull(nameof(writeStoreContentsCommand));
            _connectionStatusCommand = getConnectionsStatusCommand.ThrowIfNull(nameof(getConnectionsStatusCommand));
            _logger = logger.ThrowIfNull(nameof(logger));
            if (reservedBondSlots != null)
            {
                // Copied with ToArray so later changes to the caller's collection don't alter the
                // reserved set. It must be non-empty, because First below throws on an empty
                // sequence.
                _reservedSlotIndices = reservedBondSlots.ToArray();
            }

            // The cache receives only the first reserved index: 6 by default, 0 when CreateAsync
            // disables management.
            _storeSlots = new BluegigaBondKeyPersistentStoreSlotCache(_reservedSlotIndices.First());
        }
        /// <summary>
        /// Returns a non-null identity only when the cache already holds different keys for the
        /// same address; nothing is written then. Null means the keys were written, or identical
        /// keys already sit in a software-managed slot.
        /// </summary>
        public async Task<IBleDeviceIdentity?> TryWriteBleDeviceIdentityToPersistentStoreSlotAsync(IBleDeviceIdentity identityToAdd)
        {
            using var _ = await _storeLock.LockAsync().ConfigureAwait(false);
            
            var matchingSlot = -1; 
            if (_storeSlots.TryGetSlotAndKeysForIdentity(identityToAdd.IdentityAddress!.Value, out matchingSlot,
                out var identityInSameSlot))
            {
                // Different keys for the same address win over the caller's, and the cached
                // identity is handed back.
                if (!identityInSameSlot!.Equals(identityToAdd))
                {
                    _logger.Info(
                        $"Bond keys already have been exchanged between the device {identityToAdd.IdentityAddress} and the Bluegiga programmer which are more recent than those provided by the caller.");
                    return identityInSameSlot;
                }
                // Keys are equal at this point. Only a match in a reserved slot falls through, so
                // keys found in slot 6 are copied again into a software-managed slot and slot 6
                // keeps its entry.
                if (identityInSameSlot.Equals(identityToAdd) && 
                         _reservedSlotIndices.Contains(matchingSlot)
                         == false)
                {
                    _logger.Info($"Identical bond keys for device {identityToAdd.IdentityAddress} already exist in slot {matchingSlot}.");
                    return null;
                }
            }

            // Picks the oldest software-managed slot without an active connection, so an occupied
            // slot may be overwritten.
            if (_storeSlots.TryGetOldestSlotWithoutActiveConnection(out var firstOpenSlot, PersistentStoreSlotTypes.SoftwareManaged) == false)
            {
                _logger.Error($"No available persistent store slots to write keys for {identityToAdd.IdentityAddress} to.");
                throw new InvalidOperationException(
                    $"The Bluegiga persistent store doesn't have any open slots to write bond keys to for {identityToAdd.IdentityAddress}.");
            }

            await WriteKeysToSlotAsync(identityToAdd, firstOpenSlot).ConfigureAwait(false);

            return null;
        }

        /// <summary>
        /// Bonding is turned off while the slot contents and bitmap are written and back on
        /// afterwards. An exception from any earlier step skips the final re-enable.
        /// </summary>
        private async Task WriteKeysToSlotAsync(IBleDeviceIdentity identity, int slotIndex)
        {
            var bondingCommand = new EnableBondingCommand(false);
            await _commandTransactionAgent.ExecuteSynchronousCommandAsync(bondingCommand).ConfigureAwait(false);
            await _writeStoreContentsCommand.WritePersistentStoreSlotContentsAsync(identity, slotIndex).ConfigureAwait(false);
            // The cache is updated before building the bitmap, so a newly written reserved slot
            // counts as occupied below.
            _storeSlots.StoreIdentityInSlot(slotIndex, identity);
            
            // Starts with the low unreserved bits set. With two reserved slots, 0xFF >> 2 = 0x3F;
            // if slot 6 holds an identity, 0x3F | 0x40 = 0x7F. With eight reserved slots the base
            // is 0.
            var bitString = (byte)(0xFF >> _reservedSlotIndices.Count);
            foreach (var eachSlotIndex in _reservedSlotIndices)
            {
                if (_storeSlots.TryGetIdentityInSlot(eachSlotIndex, out _))
                {
                    bitString |= (byte)(1 << eachSlotIndex);
                }
            }
            var keyWriteCommand = new PersistentStoreWriteKeyCommand(PersistentStoreKey.BondHandleSlotIndexBitmap, 0, new byte[]{bitString});
            await _commandTransactionAgent.ExecuteSynchronousCommandAsync(keyWriteCommand).ConfigureAwait(false);
            

            bondingCommand = new EnableBondingCommand(true);
            await _commandTransactionAgent.ExecuteSynchronousCommandAsync(bondingCommand).ConfigureAwait(false);
        }

        /// <summary>
        /// The bounds check runs before the lock, so a bad index fails without waiting for other
        /// operations.
        /// </summary>
        public async Task RemoveDeviceIdentityFromPersistentStoreBySlotIndexAsync(int slotIndex)
        {
            slotIndex.ThrowIfOutOfBounds(nameof(slotIndex), 0, 8);
            using var _ = await _storeLock.LockAsync().ConfigureAwait(false);
            await EraseSlotIndexContextsImplementationAsync(slotIndex).ConfigureAwait(false);
        }

        public async Task RemoveDeviceIdentityFromPersistentStoreByIdentityAddressAsync(DeviceAddress identityAddress)
        {
            using var _ = await _storeLock.LockAsync().ConfigureAwait(false);
            // Lookup is by cache only. An address the cache doesn't know causes no device command.
            if (_storeSlots.TryGetSlotAndKeysForIdentity(identityAddress, out var slot, out var _) == false)
            {
                _logger.Info($"No record of bond keys in the Bluegiga persistent store cache for identity address {identityAddress}");
                return;
            }
            _logger.Info($"Identity address {identityAddress} has bond keys in slot index {slot} of the Bluegiga persistent store.");
            await EraseSlotIndexContextsImplementationAsync(slot).ConfigureAwait(false);
        }

        public async Task UpdateConnectionStatusFlagsForBondHandleSync(int slotIndex, ConnectionStatusFlags statusFlags)
        {
            using var _ = await _storeLock.LockAsync().ConfigureAwait(false);
            // Touches only the cache. No command is sent to the dongle.
            _storeSlots.UpdateLastAccessTimestampOrFlagsForSlot(slotIndex, statusFlags);
        }

        public async Task<IReadOnlyDictionary<int, IBleDeviceIdentity>> ReadPersistentStoreSlotContentsAsync(CancellationToken cancellationToken = default)
        {
            using var _ = await _storeLock.LockAsync().ConfigureAwait(false);
            // Discards the whole cache and rebuilds it from the device and the current connection
            // statuses.
            return await PopulatePersistentStoreCacheAsync().ConfigureAwait(false);
       }
        
        public async Task<IBleDeviceIdentity?> ReadPersistentStoreSlotContentsForIndexAsync(int slotIndex, CancellationToken cancellationToken = default)
        {
            using var _ = await _storeLock.LockAsync().ConfigureAwait(false);
            
            // The device is read first, and its answer is what gets returned in every branch.
            var identityInStore = await _readStoreContentsCommand.ReadPersistentStoreSlotContentsForIndexAsync(slotIndex, cancellationToken).ConfigureAwait(false);
            if (_storeSlots.TryGetIdentityInSlot(slotIndex, out var identityInCache) == false)
            {
                // An empty cache entry is filled from the device, but a null device result leaves
                // it empty.
                if (identityInStore != null)
                {
                    _storeSlots.StoreIdentityInSlot(slotIndex, identityInStore);    
                }
            }
            else
            {
                // A null device result or different keys counts as a mismatch, because ?.Equals
                // yields null or false. The whole cache is rebuilt, not just this slot.
                if (_disableBondKeyManagement == false && identityInStore?.Equals(identityInCache) != true)
                {
                    _logger.Info(
                        "Our cache of the contents of the Bluegiga persistent store doesn't match what we read from the programmer. This could mean the peripheral exchanged new keys with the programmer.");
                    await PopulatePersistentStoreCacheAsync().ConfigureAwait(false);
                }

                // With management disabled, the device value simply replaces the cached one. A
                // null result keeps the stale entry.
                if (_disableBondKeyManagement && identityInStore != null)
                {
                    _storeSlots.StoreIdentityInSlot(slotIndex, identityInStore);
                }
            }
            
            return identityInStore;
        }

        public async Task EnsureReservedBluegigaManagedSlotIsAvailableAsync()
        {
            using var _ = await _storeLock.LockAsync().ConfigureAwait(false);
            // Chooses among reserved-type slots only and erases the oldest one without an active
            // connection, even if it is already empty.
            if (_storeSlots.TryGetOldestSlotWithoutActiveConnection(out var unreservedIndex, PersistentStoreSlotTypes.Reserved) == false)
            {
                _logger.Error("Insufficient space in the Bluegiga dongle persistent store.");
                throw new ProgrammerException("Insufficient space in the Bluegiga dongle persistent store.");
            }

            await EraseSlotIndexContextsImplementationAsync(unreservedIndex).ConfigureAwait(false);
            // The 500 ms pause happens while the lock is still held, so every other store
            // operation waits too.
            await Task.Delay(TimeSpan.FromMilliseconds(500)).ConfigureAwait(false);
        }

        private async Task EraseSlotIndexContextsImplementationAsync(int slotIndex)
        {
            if (_disableBondKeyManagement)
            {
                // The disabled path removes the cache entry first and sends only the clear
                // command; no bitmap rewrite or per-key erase follows.
                _storeSlots.DeleteSlot(slotIndex);
                var clearCommand = new ClearBondKeysCommand(slotIndex);
                await _commandTransactionAgent.ExecuteSynchronousCommandAsync(clearCommand).ConfigureAwait(false);
                return;
            }

            // Every bond-related key type is erased for the slot, whether or not that key was ever
            // written.
            PersistentStoreKey[] allPossibleBondRelatedStoreKeys =
                new[]
                {
                    PersistentStoreKey.CentralEncryptedDiversifierAndRandomPerPeripheral,
                    PersistentStoreKey.KeyPropertiesAndLengths,
                    PersistentStoreKey.PeripheralEncryptionDiversifierAndRandomValue,
                    PersistentStoreKey.PeripheralIdentityAddress,
                    PersistentStoreKey.PeripheralIdentityResolvingKey,
                    PersistentStoreKey.PeripheralLongTermKey
                };

            // A slot the cache doesn't classify is rejected before any command reaches the dongle.
            if (_storeSlots.TryGetSlotIndexType(slotIndex, out var slotType) == false)
            {
                _logger.Error($"Slot index {slotIndex} is not a valid Bluegiga persistent store slot index.");
                throw new ArgumentOutOfRangeException(nameof(slotIndex));
            }
            
            _logger.Info($"Clearing all persistent store records for bond slot index {slotIndex} of type {slotType}");
            if (slotType == PersistentStoreSlotTypes.Reserved)
            {
                var clearCommand = new ClearBondKeysCommand(slotIndex);
                await _commandTransactionAgent.ExecuteSynchronousCommandAsync(clearCommand).ConfigureAwait(false);
                
                // The cache still holds this slot until DeleteSlot runs at the end, so the loop
                // skips it explicitly. With reserved {6, 7}, erasing 6 while 7 is occupied gives
                // 0x3F | 0x80 = 0xBF.
                var bitString = (byte)(0xFF >> _reservedSlotIndices.Count);
                foreach (var eachSlotIndex in _reservedSlotIndices)
                {
                    if (eachSlotIndex == slotIndex)
                    {
                        continue;
                    }
                    if (_storeSlots.TryGetIdentityInSlot(eachSlotIndex, out _))
                    {
                        bitString |= (byte)(1 << eachSlotIndex);
                    }
                }
                var keyWriteCommand = new PersistentStoreWriteKeyCommand(PersistentStoreKey.BondHandleSlotIndexBitmap, 0, new byte[]{bitString});
                await _commandTransactionAgent.ExecuteSynchronousCommandAsync(keyWriteCommand).ConfigureAwait(false);
                
                // This pause is also taken under the lock, before the per-key erases.
                await Task.Delay(TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);
            }
            
            // Runs for reserved and software-managed slots alike.
            foreach (var eachKey in allPossibleBondRelatedStoreKeys)
            {
                var eraseKeyCommand = new PersistentStoreEraseKeyCommand(eachKey, slotIndex);
                await _commandTransactionAgent.ExecuteSynchronousCommandAsync(eraseKeyCommand).ConfigureAwait(false);
            }
            // The cache entry goes only after every device command has completed. An exception
            // earlier leaves it cached.
            _storeSlots.DeleteSlot(slotIndex);
        }

        private async Task<IReadOnlyDictionary<int, IBleDeviceIdentity>> PopulatePersistentStoreCacheAsync()
        {
            // Cleared first so that slots now empty on the device don't survive from the old
            // cache.
            _storeSlots.ClearAllCachedSlots();
            var persistentSlotContents = await _readStoreContentsCommand.ReadPersistentStoreSlotContentsAsync().ConfigureAwait(false);
            var (_, connections) = await _connectionStatusCommand.ReadConnectionStatusesAsync().ConfigureAwait(false);
            var statusFlagsCount = 0;
            foreach (var eachRecord in persistentSlotContents)
            {
                // Skips records whose identity address is null or None. For null, ?.Equals gives
                // null, which is not false.
                if (eachRecord.Value.IdentityAddress?.Equals(DeviceAddress.None) != false)
                {
                    continue;
                }

                var identityAddress = eachRecord.Value.IdentityAddress;
                _storeSlots.StoreIdentityInSlot(eachRecord.Key, eachRecord.Value);

                // The counter grows once per record matched to a connection. Once as many records
                // as there are connections have been matched, later records get no status lookup.
                if (statusFlagsCount >= connections.Count)
                {
                    continue;
                }

                // && binds tighter than ||. A connection matches either as a public address equal
                // to the identity address, or as a resolvable private address that resolves with
                // the record's identity resolving key.
                var statusFlagsIfAvailable = connections.FirstOrDefault(x =>
                {
                    return x.AddressType == BleDeviceAddressType.Public
                           && x.DeviceAddress == identityAddress!.Value ||
                           x.AddressType == BleDeviceAddressType.RandomResolvable &&
                           x.DeviceAddress.IsPrivateAddressKnownForKey(eachRecord.Value.IdentityResolvingKey);
                });
                // A default element from FirstOrDefault means no connection matched, and the
                // counter is not advanced.
                if (statusFlagsIfAvailable != default)
                {
                    statusFlagsCount += 1;
                }

                // When nothing matched, the flags tested are those of the default element.
                if (statusFlagsIfAvailable.StatusFlags.HasFlag(ConnectionStatusFlags.Connected) == true)
                {
                    _storeSlots.UpdateLastAccessTimestampOrFlagsForSlot(eachRecord.Key, statusFlagsIfAvailable.StatusFlags);
                }
            }

            // Returns the raw device dictionary, including records skipped above for a null or
            // None address.
            return persistentSlotContents;
        }
        
        /// <summary>
        /// Builds a store and, unless management is disabled, validates the dongle's bitmap key,
        /// clears the reserved slots and fills the cache. Each step throws on failure, and no
        /// instance is returned.
        /// </summary>
        public static async Task<IBluegigaBondKeyPersistentStore> CreateAsync(IBluegigaCommandTransactionAgent transactionAgent,
            IReadPersistentStoreSlotContents readStoreContentsCommand, IWritePersistentStoreSlotContents writePersistentStoreSlotContentsCommand,
            IGetConnectionsStatusCommand getConnectionsStatusCommand, ICategorizedLogger logger,
            bool disableBondKeyManagement = false)
        {
            IReadOnlyCollection<int> reservedSlots;
            if (disableBondKeyManagement)
            {
                // All eight slots become reserved, so erases go through the plain clear path and
                // the bitmap base becomes 0.
                reservedSlots = Enumerable.Range(0, 8).ToArray();
            }
            else
            {
                reservedSlots = DefaultReservedSlotIndicesForManagedBonds;
            }
            var returnInstance = new BluegigaBondKeyPersistentStore(
                transactionAgent, readStoreContentsCommand, writePersistentStoreSlotContentsCommand, getConnectionsStatusCommand, logger, disableBondKeyManagement, reservedSlots);
            
            // In disabled mode the dongle is not queried at all; the cache fills on later reads.
            if (disableBondKeyManagement)
            {
                return returnInstance;
            }
            
            var keyReadCommand = new PersistentStoreReadKeyCommand(PersistentStoreKey.BondHandleSlotIndexBitmap, 0);
            var response = await transactionAgent.ExecuteSynchronousCommandAsync(keyReadCommand).ConfigureAwait(false);
            // A non-success return code means the bitmap key could not be read, and creation stops
            // here.
            if (response.ImmediateReturnCode != (int)Protocol.ProtocolErrorId.Success)
            {
                logger.Error("The required key 0x0002 was not present in the Bluegiga persistent store.");
                throw new InvalidOperationException("The Bluegiga dongle is not in a state where the persistent store can be managed by an application.");
            }

            // Skips the first payload byte and parses the next single byte as the bitmap value.
            var slotByte =
                (byte) response.OptionalImmediateResponsePayload.Span.Slice(1).ParseUnsignedLongFromSpan(1);
            // Values below 0x3F are rejected before any slot is touched.
            if (slotByte < MinimumExpectedSlotBitmapValue)
            {
                logger.Error($"The bond slot bitmap PS_KEY 0x0002 has value {slotByte:X2} in the Bluegiga persistent store.");
                throw new BleProgrammerCommunicationException("The Bluegiga dongle is not in a state where the persistent store can be managed by an application.");
            }

            // Clears reserved slots directly through the agent, bypassing the erase helper, so the
            // bitmap key is not rewritten here.
            foreach (var eachSlotIndex in reservedSlots)
            {
                var clearCommand = new ClearBondKeysCommand(eachSlotIndex);
                await transactionAgent.ExecuteSynchronousCommandAsync(clearCommand).ConfigureAwait(false);   
            }

            // Rebuilt after the clears, so the cache sees the reserved slots as the dongle now has
            // them.
            await returnInstance.PopulatePersistentStoreCacheAsync().ConfigureAwait(false);
            return returnInstance;
        }

        /// <summary>
        /// Holds the lock for the whole wait, so other store operations block until it finishes or
        /// times out.
        /// </summary>
        public async Task<(bool, IBleDeviceIdentity?)> TryWaitForAllKeysToBePopulatedAsync(int slotIndex, TimeSpan maxWait, CancellationToken cancellationToken = default)
        {
            using var _ = await _storeLock.LockAsync().ConfigureAwait(false);
            var (success, identity) = await _readStoreContentsCommand.TryWaitForAllKeysToBePopulatedAsync(slotIndex, maxWait, cancellationToken).ConfigureAwait(false);
            if (success)
            {
                // Only a successful wait updates the cache, and the returned identity is assumed
                // non-null then.
                _storeSlots.StoreIdentityInSlot(slotIndex, identity!);
            }

            return (success, identity);
        }
    }
}
