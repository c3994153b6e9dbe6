/*
 * Converts bonding data both ways between the Nordic peripheral secret store and the generic
 * device identity. Keys are byte-reversed in both directions, and the random value moves between a
 * number and big-endian bytes. The two methods mirror each other, so a store converted to an
 * identity and back keeps the same key bytes, although the address type always comes back as
 * Public.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Programmers.BLE.Nordic
{
    public static class DeviceIdentityConverter
    {
        public static IBleDeviceIdentity CreateDeviceIdentityFromPeripheralSecretStore(IPeripheralSecretStore store)
        {
            store.ThrowIfNull(nameof(store));

            // GetBytes gives host order, so on little-endian machines the bytes are reversed to
            // make the array big-endian; e.g. Random = 1 becomes a last byte of 01.
            byte[] bondKeyRandomValue = BitConverter.GetBytes(store.Random);
            if(BitConverter.IsLittleEndian)
            {
                Array.Reverse(bondKeyRandomValue);
            }


            // Each key's bytes are reversed, and a missing CSRK or LTK stays null.
            var bondKeys = new BleDeviceBondKeys(store.CSRK?.Reverse().AsReadOnlyCollection(),
                                                 store.LTK?.Reverse().AsReadOnlyCollection(),
                                                 store.Ediv,
                                                 bondKeyRandomValue,
                                                 store.SecureConnection);

            // When the store has no IRK, a 16-byte zero filler is used so the collection always
            // gets a value.
            var irk = store.IRK?.Reverse().AsReadOnlyCollection() ?? Enumerable.Repeat(0, 16).Select(x => (byte)x).AsReadOnlyCollection();

            var identity = new BleDeviceIdentity(store.PeerAddress.ToDeviceAddress(), new IdentityResolvingKeyCollection(irk), bondKeys);

            return identity;
        }


        public static IPeripheralSecretStore CreatePeripheralSecretStoreFromDeviceIdentity(IBleDeviceIdentity identity)
        {
            identity.ThrowIfNull(nameof(identity));

            // Bond keys are required, because the LTK, EDIV and random value are all read from
            // them below.
            if (identity.PeripheralBondKeys == null)
            {
                throw new ArgumentException($"{nameof(identity)}'s bond key property was null", nameof(identity));
            }

            // The type is set to Public whatever address type the identity held.
            var deviceAddress = new Zenrovio.DALNOREN.NordicBLE.BLE.GAP.BLEAddr()
            {
                AddrType = Zenrovio.DALNOREN.NordicBLE.Communication.AddressType.Public
            };

            deviceAddress.PhysicalAddress = new System.Net.NetworkInformation.PhysicalAddress(identity.IdentityAddress.Value.GetAddressBytes());

            // Stays 0 when the identity has no random value.
            ulong iRand = 0UL;

            if(identity.PeripheralBondKeys.RandomValue != null)
            {
                // This undoes the big-endian layout written by the other method; ToUInt64 reads
                // the first 8 bytes and throws if fewer are present.
                var data = identity.PeripheralBondKeys.RandomValue.ToArray();
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(data);
                }

                iRand = BitConverter.ToUInt64(data, 0);
            }

            var csrk = identity.PeripheralBondKeys.ConnectionSignatureResolvingKey?.Reverse()?.ToArray();
            // Unlike the CSRK, the LTK is read without a null check, so it must be present.
            var ltk = identity.PeripheralBondKeys.LongTermKey.Reverse().ToArray();
            var irk = identity.IdentityResolvingKey.Reverse()?.ToArray();

            var store = new PeripheralSecretStore(deviceAddress,
                                                  csrk,
                                                  ltk,
                                                  irk,
                                                  identity.PeripheralBondKeys.EncryptedDiversifier.GetValueOrDefault(),
                                                  iRand,
                                                   identity.PeripheralBondKeys.IsLESecureConnection);
            return store;
        }
    }
}
