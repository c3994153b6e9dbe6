using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using PRINOZO.Common.Extensions.System;
using Newtonsoft.Json;
using ProtoBuf;

namespace PRINOZO.Common.ComponentFramework.Data {
    /// <summary>
    ///     DeviceAddress is an immutable, serializable, jsonable, protocol buffer-able representation of an address.
    /// </summary>
    /// <remarks>
    ///     The concept of an address is more complicated than it appears, as sometimes people think of
    ///     it as a string container or a uint64, but as it turns out varying addresses have up to 48 bits.
    ///     During refactoring, care is taken to ensure that addresses are formed and stored in big-endian format, for
    ///     portability reasons.
    /// </remarks>
    [JsonObject(MemberSerialization.OptIn)]
    [ProtoContract]
    public readonly struct DeviceAddress : System.IEquatable<DeviceAddress>, System.IEquatable<IReadOnlyList<byte>>,
        System.IEquatable<PhysicalAddress>, System.IEquatable<string>, System.IEquatable<ulong>,
        System.IComparable<ulong> {
        /// <summary>
        /// Reused as the message for every Parse failure, so callers cannot tell a null, short or
        /// malformed string apart.
        /// </summary>
        private const string BadAddressMessage = "An invalid address was specified.";
        /// <summary>
        /// Left null by a default-constructed struct, which is why every read goes through Address
        /// and sees an empty array instead.
        /// </summary>
        private readonly byte[]? _address;

        // For JSON and Protobuf serialization/deserialization.
        [JsonProperty]
        [ProtoMember(1)]
        private byte[] Address {
            // A default(DeviceAddress) reads as empty, so it compares equal to None and prints
            // "None".
            get => _address ?? System.Array.Empty<byte>();
            init => _address = value;
        }

        /// <summary>
        ///     Returns an instance of DeviceAddress with no address.
        /// </summary>
        public static DeviceAddress None { get; } = new DeviceAddress(System.Array.Empty<byte>());

        /// <summary>
        ///     Gets the address length in bytes.
        /// </summary>
        [System.Obsolete(@"Use Count property instead.")]
        public int AddressByteCount => Address.Length;

        /// <summary>
        ///     Gets the number of address bytes used.
        /// </summary>
        public int Count => Address.Length;

        /// <summary>
        ///     Creates a new instance of DeviceAddress given a reference to an enumerable of bytes.
        /// </summary>
        /// <param name="address">The address bytes to use, in big-endian order.</param>
        public DeviceAddress(System.Collections.Generic.IEnumerable<byte> address) {
            // A struct constructor must assign every field before the property setter can run, so
            // the field is cleared first.
            _address = null; // Needed to initialize older structs.
            address.ThrowIfNull(nameof(address));
            // The length cap is 6 bytes; a 7-byte input throws even when its leading bytes are
            // zero.
            if (address.Count() > MACAddressLength) {
                throw new System.ArgumentOutOfRangeException(nameof(address),
                    System.FormattableString.Invariant(
                        $"{nameof(address)} had a count of {address.Count()} which is beyond {MACAddressLength}."));
            }

            // Arrays are used for fixed size reads and indexed access.
            // Zero length addresses are common, so unique instances of empty arrays are not created.
            Address = address.AsArray();
        }

        /// <summary>
        ///     Creates a new instance of DeviceAddress given a ulong value.
        ///     Throws an ArgumentOutOfRangeException if a value is supplied that extends beyond 6 bytes (i.e. >=2^48).
        /// </summary>
        /// <param name="addressValue">A value to use as the address, in big endian format.</param>
        public DeviceAddress(ulong addressValue) {
            // The field must be assigned before the property setter below can run.
            _address = null;

            // We only work in 6 byte or less (typically) addresses
            if ((addressValue & ~AddressValueMask) != 0) {
                throw new System.ArgumentOutOfRangeException(nameof(addressValue),
                    @"The value provided extended beyond the 48 bits allowed.");
            }

            // Prepare for serialization, real byte array (big-endian).
            Address = new byte[MACAddressLength];

            // Serialize in big-endian order.
            for (int byteShiftIndex = 0; byteShiftIndex < Address.Length; byteShiftIndex++) {
                // Index 0 gets the most significant byte, so 0x0102_0304_0506 becomes 01 02 03 04
                // 05 06. A value built this way always has 6 bytes, even when it is zero.
                Address[byteShiftIndex] = (byte)(addressValue >> (8 * (Address.Length - byteShiftIndex - 1)));
            }
        }

        /// <summary>
        ///     Returns a ulong value representing the stored address as big-endian.
        ///     Only the last 6 address bytes (48 bits) are taken into account.
        /// </summary>
        public ulong ToUInt64() {
            ulong data = 0;
            // The last byte is weighted 2^0, the one before it 2^8, and so on toward the front.
            int shiftItter = Address.Length - 1;
            // Walks back from the last byte and stops after at most 6 bytes, so an empty address
            // yields 0.
            for (int lowestIndex = System.Math.Max(Address.Length - MACAddressLength, 0), ix = shiftItter; ix >= lowestIndex; ix--) {
                // For bytes 0A 0B, this gives 0x0B + (0x0A << 8) = 0x0A0B.
                data += ((ulong)Address[ix]) << (shiftItter - ix) * 8;
            }

            return data;
        }

        /// <summary>
        ///     Overrides default equality implementation.
        /// </summary>
        /// <param name="obj">The object being compared to.</param>
        /// <returns>True if the thing being compared to is DeviceAddress (or can be converted into one), and is equal.</returns>
        public override bool Equals(object? obj) {
            // The order of the cases matters: a byte[] matches IReadOnlyList<byte> and is compared
            // byte for byte, not by numeric value.
            return obj switch {
                /* Redirections */
                DeviceAddress da                               => Equals(da),
                IReadOnlyList<byte> byteList                   => Equals(byteList),
                PhysicalAddress physicalAddress                => Equals(physicalAddress),
                string hexString                               => Equals(hexString),
                ulong @long                                    => Equals(@long),
                /* Unsupported */
                _                                              => false,
            };
        }

        /// <summary>
        ///     Determines if this instance of DeviceAddress is equal to another provided instance (i.e. value comparison).
        /// </summary>
        /// <param name="other">The other thing being compared to.</param>
        /// <returns>True if DeviceAddress objects are equal, by value.</returns>
        public bool Equals(DeviceAddress other) => ToUInt64() == other.ToUInt64();

        /// <summary>
        ///     Determines if this instance of DeviceAddress is equal to another provide instance.
        /// </summary>
        /// <param name="other">The bytes being compared to.</param>
        /// <returns>True if DeviceAddress contains the same bytes as the provided address.</returns>
        public bool Equals(System.Collections.Generic.IReadOnlyList<byte> other) =>
            other != null && other.SequenceEqual(Address);

        /// <summary>
        ///     Compare and verify this instance of DeviceAddress against another physical address.
        /// </summary>
        /// <param name="other">Another physical address to compare to.</param>
        /// <returns>True if the provided physical address is equal in byte layout.</returns>
        public bool Equals(PhysicalAddress other) => Equals(other.GetAddressBytes());

        /// <summary>
        ///     Compare and verify this instance of DeviceAddress against a string of hex values (delimited or not).
        /// </summary>
        /// <param name="other">String of hex values representing an address.</param>
        /// <returns>True if the string translates to a a matching address.</returns>
        public bool Equals(string other) {
            // Any parse failure, including null or too short input, counts as not equal instead of
            // throwing.
            try {
                return Equals(Parse(other));
            }
            catch {
                return false;
            }
        }

        /// <summary>
        ///     Compare and verify this instance of DeviceAddress against a ulong value.
        /// </summary>
        /// <param name="other">A ulong address to compare to.</param>
        /// <returns>True if the ulong address is equal to this instance in byte layout.</returns>
        public bool Equals(ulong other) => ToUInt64() == other;

        /// <summary>
        ///     Inline hashing function of all address bytes.
        /// </summary>
        /// <returns>A unique hash code.</returns>
        public override int GetHashCode() {
            /* https://cs.stackexchange.com/a/28246 */
            var hash = 668265263;
            // The hash is built from the numeric value written out as 6 bytes, so it agrees with
            // Equals.
            foreach (var addressByte in new DeviceAddress(ToUInt64()).Address) {
                // Integer overflow wraps, since the project does not enable checked arithmetic
                // here.
                hash += (hash * 374761393) ^ addressByte;
            }

            return hash;
        }

        /// <summary>
        ///     Return all address bytes as a hex string without delimiters.
        /// </summary>
        /// <returns>Hexadecimal string representation of this address.</returns>
        public override string ToString() => ToString(string.Empty);

        /// <summary>
        ///     Return all address bytes as a hex string, with specified delimiters.
        /// </summary>
        /// <param name="separator">The separator to use between address bytes (e.g. '-' or ':').</param>
        /// <returns>Hexadecimal string representation of this address.</returns>
        public string ToString(string separator = "") => Address.Length == 0 ? "None" : Address.ToHexString(separator);

        /// <summary>
        ///     Return all address bytes.
        /// </summary>
        /// <returns>An enumerable bytes, in big-endian format.</returns>
        public byte[] GetAddressBytes() => Address.ToArray();

        /// <summary>
        ///     Create a DeviceAddress object from a hexadecimal string.
        /// </summary>
        /// <param name="address">The hex string to convert into a DeviceAddress.</param>
        /// <returns>A device address created from the supplied address string.</returns>
        public static DeviceAddress Parse(string address) {
            // A single byte needs at least two hex digits, so shorter input is rejected before any
            // decoding.
            if (string.IsNullOrWhiteSpace(address) || address.Length < 2) {
                throw new System.FormatException(BadAddressMessage);
            }

            char? addressSeparator = null;
            // The separator is taken from the third character, so "AA-BB" and "AA:BB" are both
            // read as delimited and "AABB" as plain. A separator that first shows up later is not
            // detected.
            if (address.Length > 2) {
                char c = address[2];
                if (c == '-' || c == ':') {
                    addressSeparator = address[2];
                }
            }

            // Inputs longer than 6 bytes fail later in the constructor with
            // ArgumentOutOfRangeException, not FormatException.
            return new DeviceAddress(address.GetBytesFromHexString(addressSeparator));
        }

        /// <summary>
        ///     Compares the current address with another ULong and indicates whether it is greater than, equal to or less than
        ///     it.
        /// </summary>
        /// <param name="other">A ulong compared with this address</param>
        /// <returns>
        ///     A value that indicates the relative order of the addresses being compared. The return value has these
        ///     meanings:<br />Value Meaning Less than zero : This address is less than the other address.<br />Zero This
        ///     address is equal to the other address.<br />Greater than zero : This address is greater than the other address.
        /// </returns>
        public int CompareTo(ulong other) => ToUInt64().CompareTo(other);

        /// <summary>
        /// Equality is by numeric value, so addresses of different byte lengths can still be equal.
        /// </summary>
        public static bool operator ==(DeviceAddress left, DeviceAddress right) => left.Equals(right);
        public static bool operator !=(DeviceAddress left, DeviceAddress right) => !left.Equals(right);
        /// <summary>
        /// A malformed string compares as unequal instead of throwing.
        /// </summary>
        public static bool operator ==(DeviceAddress left, string right) => left.Equals(right);
        public static bool operator ==(string left, DeviceAddress right) => right.Equals(left);
        public static bool operator !=(DeviceAddress left, string right) => !left.Equals(right);
        public static bool operator !=(string left, DeviceAddress right) => !right.Equals(left);

        /// <summary>
        ///     Overload to perform explicit conversions to byte arrays.
        /// </summary>
        /// <param name="deviceAddress">DeviceAddress object to convert.</param>
        /// <returns>A byte array, representative of this object, in big-endian format.</returns>
        public static explicit operator byte[](DeviceAddress deviceAddress) => deviceAddress.GetAddressBytes();

        /// <summary>
        ///     Overload to perform explicit conversions from byte arrays.
        /// </summary>
        /// <param name="byteArray">A byte array to convert into a device address.</param>
        /// <returns>A new device address derived from the byteArray.</returns>
        public static explicit operator DeviceAddress(byte[] byteArray) => new DeviceAddress(byteArray);

        /// <summary>
        ///     Overload to perform explicit conversions from addresses to physical addresses.
        /// </summary>
        /// <param name="deviceAddress">DeviceAddress object to convert.</param>
        /// <returns>A physical address holding the bytes of this address.</returns>
        public static explicit operator System.Net.NetworkInformation.PhysicalAddress(DeviceAddress deviceAddress) =>
            new PhysicalAddress(deviceAddress.GetAddressBytes());

        /// <summary>
        ///     Overload to perform explicit conversions from physical addresses to addresses.
        /// </summary>
        /// <param name="physicalAddress">A physical address to convert into an address.</param>
        /// <returns>An address object associated with the bytes provided.</returns>
        public static explicit operator DeviceAddress(System.Net.NetworkInformation.PhysicalAddress physicalAddress) =>
            new DeviceAddress(physicalAddress.GetAddressBytes());

        /// <summary>
        /// Reads at most the last 6 bytes, as ToUInt64 does.
        /// </summary>
        public static explicit operator ulong(DeviceAddress deviceAddress) => deviceAddress.ToUInt64();

        #region Constants

        /// <summary>
        ///     The expected byte length of a URID (network interface card format).
        /// </summary>
        private const int MACAddressLength = 6;

        /// <summary>
        /// UInt64 mask for only the underlying address value
        /// </summary>
        private const ulong AddressValueMask = 0x0000_FFFF_FFFF_FFFF;

        #endregion Constants
    }

    public static class DeviceAddressExtensions {
        /// <summary>
        ///     Used to determine if an address string appears in a collection of addresses.
        /// </summary>
        /// <param name="addressStrings">The address string to check.</param>
        /// <param name="deviceAddress">The address to look for in the list.</param>
        /// <returns>True if the list of address contains the provided address.</returns>
        public static bool Contains(this System.Collections.Generic.IEnumerable<string> addressStrings,
                                    DeviceAddress deviceAddress) {
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (string addressString in addressStrings) {
                // Each string is parsed and compared through Equals(string), so unparseable
                // entries are skipped instead of throwing.
                if (deviceAddress == addressString) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each byte becomes one int in 0..255, in big-endian order.
        /// </summary>
        public static List<int> ToListOfInt(this DeviceAddress deviceAddress) =>
            deviceAddress.GetAddressBytes().SelectToList(a => (int)a);
    }
}
