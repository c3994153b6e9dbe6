/*
 * Converts a bonded BLE device identity to and from four persistent-store entries: identity
 * address, identity resolving key, long-term key, and a combined EDIV and Rand record. The
 * address, IRK and LTK bytes are stored in the reverse of the order the identity objects hold, so
 * both directions reverse them. The two private helpers pack and unpack the EDIV/Rand record. The
 * write side builds a 10-byte buffer. The read side takes EDIV from the first two bytes and Rand
 * from the last eight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager
{
    public class BleDeviceIdentityPersistentStoreFactory : IBleDeviceIdentityPersistentStoreFactory
    {
        public IBleDeviceIdentity CreateDeviceIdentityFromPersistentStoreKeyValuePair(IReadOnlyDictionary<PersistentStoreKey, BluegigaByteArray> persistentStoreValues)
        {
            // The identity address, IRK, LTK and EDIV/Rand keys must all be present, otherwise the indexer throws
            // KeyNotFoundException.
            persistentStoreValues.ThrowIfNullOrEmpty(nameof(persistentStoreValues));

            var addressBytes = persistentStoreValues[PersistentStoreKey.PeripheralIdentityAddress];

            var deviceAddress = new DeviceAddress(addressBytes.GetACopyOfDataInReversedEndianness());

            var identityResolvingKeyData = persistentStoreValues[PersistentStoreKey.PeripheralIdentityResolvingKey];

            var identityResolvingKey = new IdentityResolvingKeyCollection(identityResolvingKeyData.GetACopyOfDataInReversedEndianness());

            var ltkData = persistentStoreValues[PersistentStoreKey.PeripheralLongTermKey];
            
            // EDIV and Rand share one store entry, so they are split apart here rather than read
            // under separate keys.
            var (ediv, rand) = GetEdivAndRandFromBluegigaByteArray(persistentStoreValues[PersistentStoreKey.PeripheralEncryptionDiversifierAndRandomValue]);

            return new BleDeviceIdentity(deviceAddress, identityResolvingKey,
                new BleDeviceBondKeys(null, ltkData.GetACopyOfDataInReversedEndianness().AsReadOnlyCollection(), ediv, rand));
        }

        /// <summary>
        /// EDIV comes from the first two bytes of the record, and Rand from its last eight bytes in
        /// reverse order. For a 10-byte record b0..b9, the reversed copy starts b9, b8, and so on,
        /// so Take(8) yields b9 down to b2 and leaves out b1 and b0.
        /// </summary>
        private static (ushort, IReadOnlyCollection<byte> rand) GetEdivAndRandFromBluegigaByteArray(in BluegigaByteArray data)
        {
            var span = data.Data.Span;

            var ediv = (ushort) span.ParseIntegerFromSpan(2, true);

            var rand = data.GetACopyOfDataInReversedEndianness().Take(8).AsReadOnlyCollection();

            return (ediv, rand);
        }

        /// <summary>
        /// Produces the same four keys that CreateDeviceIdentityFromPersistentStoreKeyValuePair
        /// reads, reversing each byte sequence so that reading them back restores the identity's
        /// order.
        /// </summary>
        public IReadOnlyDictionary<PersistentStoreKey, BluegigaByteArray> CreatePersistentStoreKeyValuePairsFromDeviceIdentity(IBleDeviceIdentity identity)
        {
            identity.ThrowIfNull(nameof(identity));

            var persistentStoreKeyValuePairs = new Dictionary<PersistentStoreKey, BluegigaByteArray>(5);

            persistentStoreKeyValuePairs[PersistentStoreKey.PeripheralIdentityResolvingKey] =
                new BluegigaByteArray(identity.IdentityResolvingKey.Reverse().AsReadOnlyCollection());

            persistentStoreKeyValuePairs[PersistentStoreKey.PeripheralIdentityAddress] = new BluegigaByteArray(identity.IdentityAddress.Value.GetAddressBytes().Reverse().AsReadOnlyCollection());

            persistentStoreKeyValuePairs[PersistentStoreKey.PeripheralLongTermKey] = 
                new BluegigaByteArray(identity.PeripheralBondKeys.LongTermKey.Reverse().AsReadOnlyCollection());

            persistentStoreKeyValuePairs[PersistentStoreKey.PeripheralEncryptionDiversifierAndRandomValue] = WriteEdivAndRandToBluegigaArrayBuffer(identity.PeripheralBondKeys.EncryptedDiversifier.Value, identity.PeripheralBondKeys.RandomValue);;


            return persistentStoreKeyValuePairs;
        }

        /// <summary>
        /// Builds the 10-byte record that GetEdivAndRandFromBluegigaByteArray reads. EDIV is
        /// written into the first two bytes, and Rand, reversed, is copied into the span that
        /// WriteIntegerToSpan returns. If Rand is longer than that span, CopyTo throws.
        /// </summary>
        private static BluegigaByteArray WriteEdivAndRandToBluegigaArrayBuffer(ushort ediv,
            IReadOnlyCollection<byte> rand)
        {
            //Reverse rand and write both into a byte bufer.
            var byteArrayBufferWithEdiv = new byte[10];

            Span<byte> byteArrayBufferWithEdivAsSpan = SpanExtensions.WriteIntegerToSpan(ediv, byteArrayBufferWithEdiv.AsSpan(), 2, false);

            rand.Reverse().ToArray().AsSpan().CopyTo(byteArrayBufferWithEdivAsSpan);

            return new BluegigaByteArray(byteArrayBufferWithEdiv);
        }

        public BleDeviceIdentityPersistentStoreFactory()
        {
        }
    }
}
