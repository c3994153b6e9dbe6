/*
 * Holds up to four optional parts of a BLE device's identity, all fixed at construction: identity
 * address, IRK, peripheral bond keys and an opaque identifier. Equals compares the parts one by
 * one. Two nulls count as equal, a null against a non-null counts as different, and the IRK is
 * compared by its bytes rather than by reference. ToString renders each part on its own line, with
 * keys shown as space-separated hex.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Programmers.Connection.SecurityManager
{
    /// <summary>
    /// Represents the identity of a BLE device.
    /// </summary>
    public class BleDeviceIdentity : IBleDeviceIdentity
    {
        /// <summary>
        /// Identity Address of the device.
        /// </summary>
        public DeviceAddress? IdentityAddress { get; }

        /// <summary>
        /// Identity Resolving Key for the device.
        /// </summary>
        public IIdentityResolvingKeyCollection? IdentityResolvingKey { get; }

        /// <summary>
        /// <inheritdoc cref="IBleDeviceBondKeys" />
        /// </summary>
        public IBleDeviceBondKeys? PeripheralBondKeys { get; }

        /// <summary>
        /// <inheritdoc cref="IOpaqueBleDeviceIdentifier" />
        /// </summary>
        public IOpaqueBleDeviceIdentifier? OpaqueBleDeviceIdentifier { get; }

        /// <summary>
        /// Creates a new <see cref="IBleDeviceIdentity"/>.
        /// Prefer other constructor in scenarios where the device's opaque identifier is also known.
        /// </summary>
        public BleDeviceIdentity(DeviceAddress? identityAddress, IIdentityResolvingKeyCollection? identityResolvingKey, IBleDeviceBondKeys? bondKeys)
        {
            // A call with exactly three arguments binds to this constructor, because C# prefers an
            // overload that needs no default values filled in. In that case
            // OpaqueBleDeviceIdentifier is left null.
            IdentityAddress = identityAddress;
            IdentityResolvingKey = identityResolvingKey;
            PeripheralBondKeys = bondKeys;
        }

        /// <summary>
        /// Creates a new <see cref="IBleDeviceIdentity"/>.
        /// </summary>
        public BleDeviceIdentity(DeviceAddress? identityAddress = null, IIdentityResolvingKeyCollection? identityResolvingKey = null, IBleDeviceBondKeys? bondKeys = null, IOpaqueBleDeviceIdentifier? opaqueBleDeviceIdentifier = null)
        {
            IdentityAddress = identityAddress;
            IdentityResolvingKey = identityResolvingKey;
            PeripheralBondKeys = bondKeys;
            OpaqueBleDeviceIdentifier = opaqueBleDeviceIdentifier;
        }

        /// <inheritdoc />
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Null is a valid value")]
        public bool Equals(IBleDeviceIdentity? other)
        {
            if (other == null)
            {
                return false;
            }

            // For the nullable address, both unset counts as a match and one unset with one set
            // does not. Two set values are compared through DeviceAddress equality.
            if (IdentityAddress.HasValue ? !IdentityAddress.Value.Equals(other.IdentityAddress) : other.IdentityAddress.HasValue)
            {
                return false;
            }

            // Rejects the case where exactly one side has an IRK. After this check, a non-null IRK
            // on this side means the other side's is non-null too, so SequenceEqual below never
            // receives null.
            if (IdentityResolvingKey == null != (other.IdentityResolvingKey == null))
            {
                return false;
            }

            if (IdentityResolvingKey != null && !IdentityResolvingKey.SequenceEqual(other.IdentityResolvingKey))
            {
                return false;
            }

            // Bond keys and the opaque identifier use their own Equals. For example, two
            // identities with the same address and the same IRK bytes still differ if only one of
            // them carries an opaque identifier.
            if (PeripheralBondKeys == null ? other.PeripheralBondKeys != null : !PeripheralBondKeys.Equals(other.PeripheralBondKeys))
            {
                return false;
            }

            if (OpaqueBleDeviceIdentifier == null ? other.OpaqueBleDeviceIdentifier != null : !OpaqueBleDeviceIdentifier.Equals(other.OpaqueBleDeviceIdentifier))
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "ToString shouldn't throw")]
        public override string ToString()
        {
            // 256 is only the starting capacity; the builder grows if the key lines need more
            // room.
            var sb = new StringBuilder(256);

            // A null address or IRK still prints its label, followed by nothing.
            sb.AppendLine(FormattableString.Invariant($"Identity Address: {IdentityAddress}"));
            sb.AppendLine(FormattableString.Invariant($"IRK: {IdentityResolvingKey?.ToHexString(" ")}"));
            if (OpaqueBleDeviceIdentifier != null)
            {
                sb.AppendLine(FormattableString.Invariant($"Opaque Identifier: {OpaqueBleDeviceIdentifier}"));
            }

            // The five bond-key lines appear only when bond keys exist. Otherwise a single
            // placeholder line marks them as null.
            if (PeripheralBondKeys != null)
            {
                sb.AppendLine(FormattableString.Invariant($"LESecure: {PeripheralBondKeys.IsLESecureConnection}"));
                sb.AppendLine(FormattableString.Invariant($"LTK: {PeripheralBondKeys.LongTermKey?.ToHexString(" ")}"));
                sb.AppendLine(FormattableString.Invariant($"EDIV: {PeripheralBondKeys.EncryptedDiversifier}"));
                sb.AppendLine(FormattableString.Invariant($"Rand: {PeripheralBondKeys.RandomValue?.ToHexString(" ")}"));
                sb.AppendLine(FormattableString.Invariant($"CSRK: {PeripheralBondKeys.ConnectionSignatureResolvingKey?.ToHexString(" ")}"));
            }
            else
            {
                sb.AppendLine("PeripheralBondKeys: null");
            }

            return sb.ToString();
        }
    }
}
