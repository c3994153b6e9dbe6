using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.PersistentStore;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager
{
    /// <summary>
    /// Reads the persistent store for a Bluegiga programmer.
    /// </summary>
    public class ReadPersistentStoreSlotContentsCommand : IReadPersistentStoreSlotContents
    {
        /// <summary>
        /// Default set read for each slot; the central keys among them may be absent without
        /// marking the slot free.
        /// </summary>
        private static readonly IReadOnlyCollection<PersistentStoreKey> KnownBondRelatedKeys = new HashSet<PersistentStoreKey>
        {
            PersistentStoreKey.CentralEncryptedDiversifierAndRandomPerPeripheral,
            PersistentStoreKey.CentralIdentityResolvingKey,
            PersistentStoreKey.PeripheralEncryptionDiversifierAndRandomValue,
            PersistentStoreKey.PeripheralIdentityResolvingKey,
            PersistentStoreKey.PeripheralIdentityAddress,
            PersistentStoreKey.PeripheralLongTermKey
        };

        private const int MaximumBondKeySlots = 8;

        /// <summary>
        /// Immediate return code from the dongle meaning the requested key does not exist.
        /// </summary>
        private const int DoesNotExistReturnCode = 384;

        private readonly ICategorizedLogger _logger;
        private readonly IBluegigaCommandTransactionAgent _transactionAgent;
        private readonly IReadOnlyCollection<PersistentStoreKey> _specifiedBondRelatedKeys;
        private readonly IBleDeviceIdentityPersistentStoreFactory _deviceIdentityFactory;
        private readonly int _reservedSlotStartIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadPersistentStoreSlotContentsCommand"/> class.
        /// </summary>
        /// <param name="transactionAgent">The transaction agent.</param>
        /// <param name="deviceIdentityValueConverter">A converter used to generate device identity instances from
        /// persistent store key values.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="reservedSlotStartIndex">The reserved slot start index.</param>
        /// <param name="bondRelatedKeys">The bond related keys.</param>
        /// <exception cref="System.ArgumentNullException">transactionAgent</exception>
        /// <exception cref="System.ArgumentNullException">logger</exception>
        /// <exception cref="System.ArgumentException">bondRelatedKeys - Duplicate keys specified.</exception>
        public ReadPersistentStoreSlotContentsCommand(IBluegigaCommandTransactionAgent transactionAgent,
            IBleDeviceIdentityPersistentStoreFactory deviceIdentityValueConverter,
            ICategorizedLogger logger,
            int reservedSlotStartIndex,
            params PersistentStoreKey[] bondRelatedKeys)
        {
            _transactionAgent = transactionAgent.ThrowIfNull(nameof(transactionAgent));
            _logger = logger.ThrowIfNull(nameof(logger));
            _deviceIdentityFactory = deviceIdentityValueConverter.ThrowIfNull(nameof(deviceIdentityValueConverter));
            // The reserved start index must name one of the eight slots, 0 to 7.
            _reservedSlotStartIndex = reservedSlotStartIndex.ThrowIfOutOfBounds(nameof(reservedSlotStartIndex),
                byte.MinValue, MaximumBondKeySlots - 1);
            // A null or empty argument falls back to the known key set instead of reading nothing.
            if (bondRelatedKeys == null || bondRelatedKeys.Length == 0)
            {
                _specifiedBondRelatedKeys = KnownBondRelatedKeys;
                return;
            }

            //don't even allow duplicates
            _specifiedBondRelatedKeys = bondRelatedKeys.ThrowIfHasDuplicate(nameof(bondRelatedKeys)).AsReadOnlyCollection();
        }

        /// <summary>
        /// <para>
        /// Reads and converts bond-related and configurable persistent store slot contents on the connected
        /// Bluegiga programmer asynchronously.
        /// </para>
        /// <para>Note that only 8 bond identities are supported, how they are mapped across the
        /// underlying persistent store keys is <i>subject to change</i>.</para></summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A task that is completed once all peripheral bond identities have been read from the underlying programmer.
        /// </returns>
        /// <exception cref="System.InvalidOperationException">Transaction hasn't been set up yet.</exception>
        /// <exception cref="PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport.Exceptions.RemoteTransactionFailedException">Remote transaction failed.</exception>
        public async Task<IReadOnlyDictionary<int, IBleDeviceIdentity>> ReadPersistentStoreSlotContentsAsync(
            CancellationToken cancellationToken = default)
        {
            var identities = new Dictionary<int, IBleDeviceIdentity>(MaximumBondKeySlots);
            // Reads slots 0 to 7 in sequence; slots that read as free are left out of the
            // dictionary.
            for (int slotIndex = 0; slotIndex < MaximumBondKeySlots; slotIndex++)
            {
                IBleDeviceIdentity? identity =
                    await this.ReadPersistentStoreSlotContentsForIndexAsync(slotIndex, cancellationToken)
                        .ConfigureAwait(false);
                if (identity != null)
                {
                    identities[slotIndex] = identity;
                }
            }

            return identities;
        }

        /// <summary>
        /// <para>
        /// Reads and converts bond-related and configurable persistent store slot contents on the connected Bluegiga
        /// programmer for an index, asynchronously.
        /// </para>
        /// <para>Note that only 8 bond identities are supported, how they are mapped across the
        /// underlying persistent store keys is <i>subject to change</i>.</para></summary>
        /// <param name="slotIndex">The bond slot index to read.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A task that is completed once all peripheral bond identities have been read from the underlying programmer.
        /// </returns>
        /// <exception cref="System.InvalidOperationException">Transaction hasn't been set up yet.</exception>
        /// <exception cref="PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport.Exceptions.RemoteTransactionFailedException">Remote transaction failed.</exception>
        public async Task<IBleDeviceIdentity?> ReadPersistentStoreSlotContentsForIndexAsync(int slotIndex,
            CancellationToken cancellationToken = default)
        {
            var persistentStoreSlotValues =
                new Dictionary<PersistentStoreKey, BluegigaByteArray>(_specifiedBondRelatedKeys.Count);

            // Any missing peripheral key ends the read at once with null, so the factory is only
            // called with every required peripheral key present.
            foreach (PersistentStoreKey eachKey in _specifiedBondRelatedKeys)
            {
                var readCmd = new PersistentStoreReadKeyCommand(eachKey, slotIndex);
                IImmediateResponseCommandTransaction result =
                    await _transactionAgent.ExecuteSynchronousCommandAsync(readCmd, cancellationToken)
                        .ConfigureAwait(false);

                //Note that it is not always an error if the central keys are undefined! Everything must be defined for
                //the peripheral keys, though.
                if (result.ImmediateReturnCode == DoesNotExistReturnCode &&
                    (eachKey == PersistentStoreKey.CentralEncryptedDiversifierAndRandomPerPeripheral ||
                     eachKey == PersistentStoreKey.CentralIdentityResolvingKey))
                {
                    continue;
                }

                if (result.ImmediateReturnCode == DoesNotExistReturnCode)
                {
                    _logger.Debug($"Persistent store slot index {slotIndex} is free on the Bluegiga programmer.");
                    return null;
                }

                // A payload needs a length byte plus at least one data byte; anything shorter is
                // treated as a free slot, not an error.
                if (result.OptionalImmediateResponsePayload.Length < 2)
                {
                    _logger.Debug($"Persistent store key {eachKey}:{slotIndex} returned success on read, but doesn't " +
                        $"actually have any data. We will treat {slotIndex} as a free slot.");
                    return null;
                }

                // The response payload is length-prefixed, so the first byte gives the number of
                // data bytes that follow.
                persistentStoreSlotValues[eachKey] =
                    new BluegigaByteArray(result.OptionalImmediateResponsePayload, true);
            }

            return _deviceIdentityFactory.CreateDeviceIdentityFromPersistentStoreKeyValuePair(
                persistentStoreSlotValues);
        }

        /// <summary>
        /// Attempts to read the persistent store keys for a slot, but returning all the values for the operation as soon
        /// as all of the required keys are populated.
        /// <para>This statement regarding getting all the keys at once is because the stack doesn't necessarily populate
        /// one key at a time. It is entirely possible that a single persistent store read can
        /// come back with half of the keys filled in.</para>
        /// </summary>
        /// <param name="slotIndex">Index of the slot to read.</param>
        /// <param name="maxWait">The maximum wait for the keys to be populated. If the device is in software mode,
        /// for instance, the function will <b>always</b> wait for this amount of time.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A result indicating whether or not all the keys were read successfully (meaning one call to read
        /// the slot returned all of the required keys), and all of the keys that were read successfully in this call.
        /// </returns>
        public async Task<(bool allKeysPopulated, IBleDeviceIdentity? deviceIdentity)>
            TryWaitForAllKeysToBePopulatedAsync(int slotIndex, TimeSpan maxWait,
            CancellationToken cancellationToken = default)
        {
            // Only reserved slots can be waited on, from the reserved start index up to 7.
            _ = slotIndex.ThrowIfOutOfBounds(nameof(slotIndex),
                _reservedSlotStartIndex, MaximumBondKeySlots - 1);

            DateTimeOffset startTime = DateTimeOffset.UtcNow;
            IBleDeviceIdentity? keysRead;
            // Polls every 30 ms until a full identity reads back or maxWait has passed since the
            // start.
            do
            {
                keysRead = await this.ReadPersistentStoreSlotContentsForIndexAsync(slotIndex, cancellationToken)
                    .ConfigureAwait(false);
                if (keysRead == null)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(30), cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    return (true, keysRead);
                }
            } while (DateTimeOffset.UtcNow - startTime < maxWait);

            //last attempt just in case we missed our window?
            keysRead = await this.ReadPersistentStoreSlotContentsForIndexAsync(slotIndex, cancellationToken)
                .ConfigureAwait(false);

            return (keysRead != null, keysRead);
        }
    }
}
