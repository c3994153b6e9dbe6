/*
 * Pairs a device address with a flag for whether it is public, so BLE addresses can be compared,
 * sorted and used as keys. Equality and hashing use both parts, so the same address with different
 * flags counts as two distinct values.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga
{
    /// <summary>
    /// Wrapper around <see cref="DeviceAddress"/> that includes information about whether it is a public address.
    /// </summary>
    internal readonly struct BleAddress : IEquatable<BleAddress>, IComparable<BleAddress>
    {
        /// <summary>
        /// The base BLE address.
        /// </summary>
        public DeviceAddress Address { get; }

        /// <summary>
        /// Whether the address is a public address.
        /// </summary>
        public bool IsPublicAddress { get; }

        public BleAddress(DeviceAddress address, bool isPublic)
        {
            this.Address = address;
            this.IsPublicAddress = isPublic;
        }

        /// <summary>
        /// Ordering puts the public flag into the top bit of the 64-bit value before comparing. For
        /// example, a public address with value 0x00 becomes 0x8000_0000_0000_0000 and compares
        /// greater than a non-public address with value 0x01.
        /// </summary>
        public int CompareTo(BleAddress other)
        {
            ulong left = Address.ToUInt64();
            if (IsPublicAddress)
            {
                left |= 0x8000_0000_0000_0000;
            }

            ulong right = other.Address.ToUInt64();
            if (other.IsPublicAddress)
            {
                right |= 0x8000_0000_0000_0000;
            }

            return left.CompareTo(right);
        }

        public bool Equals(BleAddress other)
        {
            // Checks the same two parts that GetHashCode mixes, so equal values always hash alike.
            return Address.Equals(other.Address) && IsPublicAddress == other.IsPublicAddress;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-add overflow wrap silently instead of throwing when
            // the build checks arithmetic.
            unchecked
            {
                var hashCode = -1605666245;
                hashCode = hashCode * -1521134295 + Address.GetHashCode();
                hashCode = hashCode * -1521134295 + IsPublicAddress.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(BleAddress left, BleAddress right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(BleAddress left, BleAddress right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            if (obj is BleAddress other)
            {
                return Equals(other);
            }

            return false;
        }
    }
}
