using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using Nito.AsyncEx.Synchronous;
using System;
using System.Linq;

namespace PRINOZO.FCP.ProgrammerSDK.BLE.Framework
{
    /// <summary>
    /// A persisted record of an IBleDeviceIdentity.
    /// </summary>
    public class BleDeviceIdentityStoreRecord
    {
        /// <summary>
        /// Creates a record for the given device identity.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="bleDeviceIdentity"/> is <see langword="null"/>.</exception>
        public BleDeviceIdentityStoreRecord(IBleDeviceIdentity bleDeviceIdentity, bool createdByBleProgrammer)
        {
            DeviceIdentity = bleDeviceIdentity.ThrowIfNull(nameof(bleDeviceIdentity));

            // Only records made by the BLE programmer start with confirmed keys and a last access
            // time; others keep false and default(DateTimeOffset) until set.
            if (createdByBleProgrammer)
            {
                BondKeysConfirmedAsValid = true;
                LastAccessTimestamp = DateTimeOffset.UtcNow;
            }
        }

        /// <summary>
        /// True when the bond keys of this identity are known to be valid.
        /// Set for records created by the BLE programmer.
        /// </summary>
        public bool BondKeysConfirmedAsValid { get; set; }

        public DateTimeOffset LastAccessTimestamp { get; set; }

        /// <summary>
        /// Readonly (does not have a public setter).
        /// </summary>
        public IBleDeviceIdentity DeviceIdentity { get; }

        /// <summary>
        /// Determines whether the other identity belongs to the same device as this one,
        /// by comparing the opaque device identifier, the identity address and the identity resolving key.
        /// </summary>
        public bool IsOtherDeviceIdentityAssociatedWithTheSameDevice(BleDeviceIdentityStoreRecord otherIdentity)
        {
            // A null record passes a null identity on, which gives false rather than throwing.
            return IsOtherDeviceIdentityAssociatedWithTheSameDevice(otherIdentity?.DeviceIdentity);
        }

        public bool IsOtherDeviceIdentityAssociatedWithTheSameDevice(IBleDeviceIdentity otherIdentity)
        {
            if (otherIdentity == null || DeviceIdentity == null)
            {
                return false;
            }

            // The checks run in order and the first match wins: opaque identifier, then identity
            // address, then IRK. A null identifier on this side never matches.
            if (DeviceIdentity.OpaqueBleDeviceIdentifier?.Equals(otherIdentity.OpaqueBleDeviceIdentifier) ?? false)
            {
                return true;
            }

            // Both addresses must be present; two null addresses do not count as the same device.
            if (otherIdentity.IdentityAddress != null && DeviceIdentity.IdentityAddress != null
                && DeviceIdentity.IdentityAddress.Equals(otherIdentity.IdentityAddress))
            {
                return true;
            }

            // Note: sometimes our IRK has an arbitrary zeroed out value that is set from NRF Connect when exporting bonds
            if (!otherIdentity.IdentityResolvingKey.GetIsIrkNullOrZero()
                && !DeviceIdentity.IdentityResolvingKey.GetIsIrkNullOrZero())
            {
                // Compared byte by byte, so keys of different length or order never match.
                if (otherIdentity.IdentityResolvingKey.SequenceEqual(DeviceIdentity.IdentityResolvingKey))
                {
                    return true;
                }
            }

            // No shared identifier, address or usable key, so the identities are treated as
            // different devices.
            return false;
        }
    }
}
