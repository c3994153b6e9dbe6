using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.PersistentStore;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.SecurityManager;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager
{
    /// <summary>
    /// Provides a command used to write all necessary data for a peripheral device identity to a Bluegiga programmer's
    /// persistent store asynchronously.
    /// </summary>
    public class WritePersistentStoreSlotContents : IWritePersistentStoreSlotContents
    {
        /// <summary>
        /// Slot indices written here must fall in 0 to 7.
        /// </summary>
        private const int BondKeySlotCount = 8;

        /// <summary>
        /// Default keys and their write order for a slot; the central E-Div and Rand is written
        /// separately when requested.
        /// </summary>
        private static readonly ReadOnlyMemory<PersistentStoreKey>
            DefaultBondKeysToWriteForManagedSlots = new[]
            {
                PersistentStoreKey.PeripheralEncryptionDiversifierAndRandomValue,
                PersistentStoreKey.PeripheralIdentityAddress,
                PersistentStoreKey.PeripheralIdentityResolvingKey,
                PersistentStoreKey.PeripheralLongTermKey,
            };

        private readonly ReadOnlyMemory<byte> DefaultKeyPropertiesValue = new byte[] { 0x10, 0x00, 0x00, 0x5B };

        private readonly IReadOnlyCollection<PersistentStoreKey> _bondRelatedKeysAndOrder;
        private readonly IBluegigaCommandTransactionAgent _agent;
        private readonly ICategorizedLogger _log;
        private readonly IBleDeviceIdentityPersistentStoreFactory _identityFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="WritePersistentStoreSlotContents"/> class.
        /// </summary>
        /// <param name="agent">The agent.</param>
        /// <param name="log">The log.</param>
        /// <param name="persistentStoreFactory">The persistent store factory.</param>
        public WritePersistentStoreSlotContents(IBluegigaCommandTransactionAgent agent, ICategorizedLogger log,
            IBleDeviceIdentityPersistentStoreFactory? persistentStoreFactory = null)
            : this(agent, log, persistentStoreFactory, DefaultBondKeysToWriteForManagedSlots.ToArray()) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WritePersistentStoreSlotContents"/> class.
        /// </summary>
        /// <param name="agent">The agent.</param>
        /// <param name="log">The log.</param>
        /// <param name="persistentStoreFactory">The persistent store factory.</param>
        /// <param name="bondRelatedKeysAndWriteOrder">The bond related keys.</param>
        public WritePersistentStoreSlotContents(
            IBluegigaCommandTransactionAgent agent,
            ICategorizedLogger log,
            IBleDeviceIdentityPersistentStoreFactory? persistentStoreFactory = null,
            params PersistentStoreKey[]  bondRelatedKeysAndWriteOrder)
        {
            _agent = agent.ThrowIfNull(nameof(agent));
            _log = log.ThrowIfNull(nameof(log));
            // At least one key is required; write order follows the sequence passed in.
            _bondRelatedKeysAndOrder = bondRelatedKeysAndWriteOrder.ThrowIfNullOrEmpty(nameof(bondRelatedKeysAndWriteOrder));
            _identityFactory = persistentStoreFactory ?? new BleDeviceIdentityPersistentStoreFactory();
        }

        /// <summary>
        /// Attempts to write a complete device identity for a slot.
        /// </summary>
        /// <param name="deviceIdentity">The device identity.</param>
        /// <param name="slotIndex">The slot index. If this is not a multiple bonding stack the slot <i>must</i>
        /// be index 0!</param>
        /// <param name="toggleBonding">if set to <c>true</c>, toggles the bonding on/off.</param>
        /// <param name="includeCentralEdivAndRand">If <c>true</c> writes the E-Div and Rand for the slot index
        /// if received from the remote device.</param>
        public async Task WritePersistentStoreSlotContentsAsync(IBleDeviceIdentity deviceIdentity, int slotIndex,
            bool toggleBonding = true, bool includeCentralEdivAndRand = false)
        {
            _ = deviceIdentity.ThrowIfNull(nameof(deviceIdentity));
            _ = slotIndex.ThrowIfOutOfBounds(nameof(slotIndex), byte.MinValue, BondKeySlotCount - 1);

            // Bonding is turned off while the slot is written and turned back on only after the
            // key properties entry is stored.
            if (toggleBonding)
            {
                var disableBondingCommand = new EnableBondingCommand(false);
                await _agent.ExecuteSynchronousCommandAsync(disableBondingCommand).ConfigureAwait(false);
            }

            IReadOnlyDictionary<PersistentStoreKey, BluegigaByteArray> bluegigaKeyValuePairs = _identityFactory.
                CreatePersistentStoreKeyValuePairsFromDeviceIdentity(deviceIdentity);

            foreach (PersistentStoreKey eachKey in _bondRelatedKeysAndOrder)
            {
                // Every key in the write list must come out of the identity conversion; otherwise
                // this throws, possibly after earlier keys have already been written and with
                // bonding still off.
                if (!bluegigaKeyValuePairs.TryGetValue(eachKey, out BluegigaByteArray keyValue))
                {
                    throw new ArgumentException($"Missing required key {eachKey} from {deviceIdentity} converted values.");
                }

                var writeCmd = new PersistentStoreWriteKeyCommand(eachKey, slotIndex, keyValue.Data);
                await _agent.ExecuteSynchronousCommandAsync(writeCmd).ConfigureAwait(false);
            }

            if (includeCentralEdivAndRand)
            {
                // The central entry reuses the peripheral E-Div and Rand value, so the conversion
                // must produce that key even if it is not in the write list.
                var writeCmd = new PersistentStoreWriteKeyCommand(
                    PersistentStoreKey.CentralEncryptedDiversifierAndRandomPerPeripheral,
                    slotIndex,
                    bluegigaKeyValuePairs[PersistentStoreKey.PeripheralEncryptionDiversifierAndRandomValue].Data);
                await _agent.ExecuteSynchronousCommandAsync(writeCmd).ConfigureAwait(false);
            }

            // Key properties are written last for every slot, after the keys they describe.
            var keyPropertyCmd = new PersistentStoreWriteKeyCommand(PersistentStoreKey.KeyPropertiesAndLengths,
                slotIndex, DefaultKeyPropertiesValue);
            await _agent.ExecuteSynchronousCommandAsync(keyPropertyCmd).ConfigureAwait(false);

            if (toggleBonding)
            {
                var enableBondingCommand = new EnableBondingCommand(true);
                await _agent.ExecuteSynchronousCommandAsync(enableBondingCommand).ConfigureAwait(false);
            }
        }
    }
}
