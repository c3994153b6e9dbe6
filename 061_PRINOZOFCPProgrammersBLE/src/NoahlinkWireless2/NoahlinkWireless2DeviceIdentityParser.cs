using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using Nibelung2.CPD.Device;
using Nibelung2.Communication.Base.HCI;
using Nibelung2.Domain;
using Nibelung2.GATT.Server;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2
{
    /// <summary>
    /// Converts stored bond data between the Nibelung 1 and Nibelung 2 identity formats; key byte
    /// arrays are reversed in both directions.
    /// </summary>
    internal static class NoahlinkWireless2DeviceIdentityParser
    {
        /// <summary>
        /// Function to convert a Nibelung 1 identity to a Nibelung 2 identity usable by the NoahLink Wireless 2 programmer.
        /// Note: This function currently assumes that IDENTITY_ADDRESS_INFORMATION from the old versions of the FCP will
        /// always be "Public" for the FCP identity address
        /// </summary>
        /// <param name="deviceIdentity">The Nibelung 1 IBleDeviceIdentity instance to convert to Nibelung 2 identity format</param>
        /// <param name="programmerIdentityAddress">The BLE address of the programmer. Required because this data was not
        /// exchanged during the Nibelung 1 bonding process.</param>
        /// <param name="noahlinkWirelessProgrammerAddressType">The address type of the programmer. This information was not
        /// exchanged during the Nibelung 1 bonding process, so there is no way to get it from the Nibelung 1 identity.
        /// Defaults to public if not provided</param>
        public static DeviceIdentity CreateNlw2DeviceIdentityFromZenrovioDeviceIdentity(IBleDeviceIdentity deviceIdentity, DeviceAddress programmerIdentityAddress, AddressType noahlinkWirelessProgrammerAddressType = AddressType.Public)
        {
            if (deviceIdentity is null)
            {
                throw new ArgumentNullException(nameof(deviceIdentity));
            }

            // Only the identity address is checked here; the IRK and every bond key may be null
            // and are passed on as null.
            if (!deviceIdentity.IdentityAddress.HasValue)
            {
                throw new ArgumentNullException(nameof(deviceIdentity),
                    "An identity address must be provided to create a NLW identity instance from an IBleDeviceIdentity instance.");
            }

            // DeviceAddress.None is rejected because the central address is built from these
            // bytes.
            if (programmerIdentityAddress == DeviceAddress.None)
            {
                throw new ArgumentOutOfRangeException(nameof(programmerIdentityAddress),
                    "An identity address was not specified.");
            }

            // A cast integer that is not a defined AddressType would otherwise reach the new
            // central Address unchecked.
            if (!Enum.IsDefined(typeof(AddressType), noahlinkWirelessProgrammerAddressType))
            {
                throw new ArgumentOutOfRangeException($"Undefined {nameof(AddressType)} enumeration value {noahlinkWirelessProgrammerAddressType}.");
            }

            // For Nibelung 1, all address types are public (from the ASIC), even if a LE Random Static address
            // is supplied to the programmer. We tried to use the LE Random Static address flag in the identity
            // resolving key, but that resulted in issues with bonding
            var peerAddress = new Address(AddressType.Public, deviceIdentity.IdentityAddress.Value.GetAddressBytes());
            // EDIV is a value, not a byte array, so it is the only bond field not reversed.
            var ediv = deviceIdentity.PeripheralBondKeys?.EncryptedDiversifier;
            var irk = deviceIdentity.IdentityResolvingKey?.Reverse().ToArray(); // LSB -> MSB
            var ltk = deviceIdentity.PeripheralBondKeys?.LongTermKey?.Reverse().ToArray(); // LSB -> MSB
            var rand = deviceIdentity.PeripheralBondKeys?.RandomValue?.Reverse().ToArray(); // LSB -> MSB

            // With an LTK present, RAND and EDIV must be both present or both absent; without an
            // LTK the pair is not checked.
            if (
                ltk is not null &&
                rand is null !=
                !ediv.HasValue)
            {
                throw new ArgumentException("EDIV and RAND must either both be null, or both be non-null.", nameof(deviceIdentity));
            }

            // We don't know for sure the ASIC type of the device identity provided, but if a non-zero CSRK is in the 
            // bond keys, it is masked.
            var csrk = deviceIdentity.PeripheralBondKeys?.ConnectionSignatureResolvingKey?.Reverse().ToArray(); // LSB -> MSB
            // An all-zero 16-byte CSRK counts as no CSRK, so only a non-zero key marks the
            // security level as masked.
            var securityLevelIsMasked = csrk is not null && !csrk.SequenceEqual(Enumerable.Repeat<byte>(0, 16));

            // Assumption: if we have the LTK, we must have done LE Secure Connections pairing
            // We won't actually know until we receive the first encrypted communication from the programmer, at which point we should validate.
            var usesSecureConnections = ltk is not null && deviceIdentity.PeripheralBondKeys.IsLESecureConnection;

            // These fields of the Nibelung 2 identity are never actually exchanged during Nibelung 1 bonding
            DatabaseHash peripheralDatabaseHash = null;
            // The values below are fixed defaults because the Nibelung 1 identity carries no
            // source for them.
            var peripheralAllowsConnectionCreation = true;
            var useLatestLinkEncryptionKeySize = false;
            var addressTimeoutMode = LePrivacyMode.OffModeOnlyAccepted;
            var sddFeatures = ClientSupportedFeaturesOptions.None;

            var centralAddress = new Address(noahlinkWirelessProgrammerAddressType, programmerIdentityAddress.GetAddressBytes());
            // A missing EDIV becomes 0 here; ExtractDeviceIdentityFields maps 0 with no RAND back
            // to null.
            return DeviceIdentity.CreateFromKnownValues(peerAddress, ediv.GetValueOrDefault(0), irk,
                ltk, rand, csrk, centralAddress, securityLevelIsMasked, usesSecureConnections,
                useLatestLinkEncryptionKeySize, peripheralAllowsConnectionCreation, addressTimeoutMode, sddFeatures,
                peripheralDatabaseHash);
        }

        /// <summary>
        /// Extracts identity-specific fields from a Nibelung 2 <see cref="DeviceIdentity"/> instance
        /// for use by the FCP
        /// </summary>
        public static IBleDeviceIdentity ExtractDeviceIdentityFields(DeviceIdentity deviceIdentity)
        {
            if (deviceIdentity is null)
            {
                throw new ArgumentNullException(nameof(deviceIdentity));
            }

            // Nibelung 2 stores key values as MSB (with a few exceptions)
            // Nibelung 1 stores key values as LSB

            // Go backwards from Nibelung 2 -> Nibelung 1 representation
            var identityResolvingKeyBytes = deviceIdentity.Irk?.Reverse().ToArray();
            var ltk = deviceIdentity.Ltk?.Reverse().ToArray();
            var rand = deviceIdentity.Rand?.Reverse().ToArray();
            var csrk = deviceIdentity.Csrk?.Reverse().ToArray();
            ushort? ediv = deviceIdentity.Ediv;
            // Undoes the EDIV default of 0 so a round trip without RAND gives a null EDIV again; a
            // real EDIV of 0 without RAND is also read as absent.
            if (rand is null && deviceIdentity.Ediv == 0)
            {
                ediv = null;
            }

            // The address type is dropped; only the address bytes go into the Nibelung 1 identity.
            DeviceAddress? deviceIdentityAddress = new DeviceAddress(((AddressWithoutType)deviceIdentity.Address)?.ToByteArray());

            IBleDeviceBondKeys bondKeys = null;
            // Bond keys exist only when an LTK exists; CSRK, EDIV and RAND are discarded without
            // one.
            if (ltk is not null)
            {
                bondKeys = new BleDeviceBondKeys(csrk, ltk, ediv, rand,
                    deviceIdentity.SecureConnections);
            }

            return new BleDeviceIdentity(deviceIdentityAddress, identityResolvingKeyBytes is not null ? new IdentityResolvingKeyCollection(identityResolvingKeyBytes) : null, bondKeys);
        }
    }
}
