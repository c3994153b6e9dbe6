using PRINOZO.Common.Extensions.System;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// Bluetooth UUID of 2, 4 or 16 bytes, kept most significant byte first; equality, hashing and
    /// ordering expand shorter forms onto the Bluetooth base UUID so equivalent lengths match.
    /// </summary>
    public class Uuid : IReadOnlyList<byte>, IComparable<Uuid>, IEquatable<Uuid>
    {
        private readonly byte[] _uuidBytesInMsbOrder;

        public int BitCount => Count * 8;

        public int Count => _uuidBytesInMsbOrder.Length;

        public byte this[int index] => _uuidBytesInMsbOrder[index];

        public IEnumerator<byte> GetEnumerator() => ((IEnumerable<byte>)_uuidBytesInMsbOrder).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _uuidBytesInMsbOrder.GetEnumerator();

        /// <summary>
        /// Create a new <see cref="Uuid"/> instance from the provided byte array.
        /// </summary>
        /// <param name="uuidBytesInBigEndianOrder">Valid byte arrays are 2-byte, 4-byte, or 16-byte.</param>
        public Uuid(IEnumerable<byte> uuidBytesInBigEndianOrder)
        {
            // The input is copied, so later changes to the caller's collection do not affect this
            // instance.
            byte[]? byteArrayCopy = uuidBytesInBigEndianOrder.ThrowIfNullOrEmpty(nameof(uuidBytesInBigEndianOrder)).ToArray();

            if (!ValidByteLength(byteArrayCopy.Length))
            {
                throw new ArgumentOutOfRangeException($"Invalid number of bytes: {byteArrayCopy.Length}. Must be 2, 4, or 16.");
            }

            _uuidBytesInMsbOrder = byteArrayCopy;
        }

        /// <summary>
        /// Create a copy of an existing <see cref="Uuid"/> instance.
        /// </summary>
        public Uuid(Uuid? otherUuid)
            : this(uuidBytesInBigEndianOrder: otherUuid?._uuidBytesInMsbOrder)
        {
        }

        /// <summary>
        /// Copy this <see cref="Uuid"/> instance's bytes in a new byte array, in big endian most-significant-bit-first order.
        /// </summary>
        /// <remarks>
        /// Unless otherwise specified, this first byte returned here will be the value typically
        /// shown at the beginning of a Bluetooth address or shown first in a string representation.
        /// </remarks>
        public byte[] ToByteArray()
        {
            byte[] copyOfInternalArray = new byte[Count];
            for (int i = 0; i < Count; i++)
            {
                copyOfInternalArray[i] = _uuidBytesInMsbOrder[i];
            }

            return copyOfInternalArray;
        }

        /// <summary>
        /// Copy this <see cref="Uuid"/> instance's bytes as if this is a Bluetooth 128-bit UUID in a new byte array, in big endian most-significant-bit-first order.
        /// </summary>
        /// <remarks>
        /// Unless otherwise specified, this first byte returned here will be the value typically
        /// shown at the beginning of a Bluetooth address or shown first in a string representation.
        /// </remarks>
        public byte[] To16ByteArray()
        {
            // Gatt UUIDs can be 4-byte, 16-bit, or 128-bit
            // - 4-byte UUIDs are generally indicative of 128-bit Eir Uuid / Service Uuid / Profile Uuid (all the same thing, or similar) with the base UUID and look like #uuuuuuuu#-0000-1000-8000-00805F9B34FB
            // - 16-bit UUIDs are generally indicative of SIG-standard Gatt Characteristic UUIDs and look like #uuuu
            // - 128-bit UUIDs can be a Helper Class UUID or custom UUID and look like #uuuuuuuu-uuuu-uuuu-uuuu-uuuuuuuuuuuu
            return CopyToBluetooth128BitArray(_uuidBytesInMsbOrder);
        }

        /// <summary>
        /// Private helper method to convert the UUID to common UUID string format (i.e. #uuuuuuuu-uuuu-uuuu-uuuu-uuuuuuuuuuuu)
        /// </summary>
        private static string ToUuidString(IList<byte> bytes)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Dashes are placed before bytes 4, 6, 8 and 10, so a 2-byte UUID prints as four hex
            // digits and a 4-byte one as eight, with no dashes.
            for (int index = 0; index < bytes.Count(); index++)
            {
                switch (index)
                {
                    case 4:
                    case 6:
                    case 8:
                    case 10:
                        stringBuilder.Append("-");
                        break;
                }

                stringBuilder.Append(bytes[index].ToString("X2", CultureInfo.InvariantCulture));
            }

            return stringBuilder.ToString();
        }

        public override string ToString()
        {
            return ToUuidString(_uuidBytesInMsbOrder);
        }

        public string ToUuid128String()
        {
            return ToUuidString(To16ByteArray());
        }

        // These are special bytes that use the Bluetooth standard, see the Bluetooth Core v5.1 specification, specifically the Service UUID
        // section, or look online. This is required for comparison with another UUID since another instance
        // may be a different length and we want automatic conversion here.
        private static readonly byte[] BluetoothBaseUuid128Bytes = new byte[16] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x10, 0x00, 0x80, 0x00, 0x00, 0x80, 0x5F, 0x9B, 0x34, 0xFB };

        /// <summary>
        /// A 2-byte value goes into bytes 2 and 3 and a 4-byte value into bytes 0 to 3, with the
        /// rest from the base UUID; 0x180A becomes 0000180A-0000-1000-8000-00805F9B34FB.
        /// </summary>
        private static byte[] CopyToBluetooth128BitArray(byte[] inputArray)
        {
            // Gatt UUIDs can be 4-byte, 16-bit, or 128-bit
            // - 4-byte UUIDs are generally indicative of 128-bit Eir Uuid / Service Uuid / Profile Uuid (all the same thing, or similar) with the base UUID and look like #uuuuuuuu#-0000-1000-8000-00805F9B34FB
            // - 16-bit UUIDs are generally indicative of SIG-standard Gatt Characteristic UUIDs and look like #uuuu
            // - 128-bit UUIDs can be a Helper Class UUID or custom UUID and look like #uuuuuuuu-uuuu-uuuu-uuuu-uuuuuuuuuuuu
            int length = inputArray.Length;
            if (ValidByteLength(length))
            {
                byte[] returnArray = new byte[16];

                // Bytes 0 and 1 of a 2-byte value come from the base, which are zero.
                for (int i = 0; i < 16; ++i)
                {
                    if (length == 16)
                    {
                        returnArray[i] = inputArray[i];
                    }
                    else if (length == 2 && (i == 2 || i == 3))
                    {
                        returnArray[i] = inputArray[i - 2];
                    }
                    else if (length == 4 && i < 4)
                    {
                        returnArray[i] = inputArray[i];
                    }
                    else
                    {
                        returnArray[i] = BluetoothBaseUuid128Bytes[i];
                    }
                }

                return returnArray;
            }

            throw new ArgumentOutOfRangeException(nameof(inputArray), "Only 2, 4, and 16 byte arrays are supported.");
        }

        public override int GetHashCode()
        {
            // Hashing the expanded form keeps the hash consistent with Equals across lengths.
            byte[] hashBytes = Count == 16 ? _uuidBytesInMsbOrder : To16ByteArray();
            unchecked
            {
                int result = 17;
                foreach (byte b in hashBytes)
                {
                    result = result * 31 + b;
                }

                return result;
            }
        }

        public override bool Equals(object? obj)
        {
            // Check to make sure the object inst is not null
            if (obj is null)
            {
                return false;
            }

            // Check whether the compared object is this same object
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            byte[] bytesToCompare;

            if (obj is Uuid objAsUuid)
            {
                bytesToCompare = objAsUuid._uuidBytesInMsbOrder;
            }
            else if (obj is IEnumerable<byte> objAsList)
            {
                // Plain byte sequences of a valid length compare like a Uuid of that length.
                bytesToCompare = objAsList.ToArray();
                if (!ValidByteLength(bytesToCompare.Length))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            byte[] thisArray = _uuidBytesInMsbOrder;
            // Both sides are expanded only when lengths differ, so same-length values compare byte
            // for byte.
            if (bytesToCompare.Length != thisArray.Length)
            {
                // In this case, we need to make both 128-bit first
                if (thisArray.Length != 16)
                {
                    thisArray = CopyToBluetooth128BitArray(_uuidBytesInMsbOrder);
                }

                if (bytesToCompare.Length != 16)
                {
                    bytesToCompare = CopyToBluetooth128BitArray(bytesToCompare);
                }
            }

            return FastArrayCompare(thisArray, bytesToCompare, out _);
        }

        /// <summary>
        /// Orders byte by byte from the most significant byte; different lengths are compared in
        /// their 16-byte form.
        /// </summary>
        public int CompareTo(Uuid other)
        {
            // A null argument throws instead of sorting first.
            other.ThrowIfNull(nameof(other));

            if (Count == other.Count)
            {
                // Optimization if they're the same length no need to expand the arrays
                for (int i = 0; i < Count; i++)
                {
                    // The result is the byte difference, so only its sign is meaningful.
                    int compareResult = this[i] - other[i];
                    if (compareResult != 0)
                    {
                        return compareResult;
                    }
                }

                return 0;
            }

            byte[] thisAs128BitArray = Count == 16 ? _uuidBytesInMsbOrder : To16ByteArray();
            byte[] otherAs128BitArray = other.Count == 16 ? other._uuidBytesInMsbOrder : other.To16ByteArray();

            bool areEqual = FastArrayCompare(thisAs128BitArray, otherAs128BitArray, out int? compareResultIfSameLength);
            if (areEqual)
            {
                return 0;
            }

            // Both arrays are 16 bytes here, so the compare result is always set when they differ.
            return compareResultIfSameLength!.Value;
        }

        public bool Equals(Uuid? other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Cross-length comparison happens in CompareTo
            return CompareTo(other) == 0;
        }

        /// <summary>
        /// Two nulls are equal; null never equals an instance.
        /// </summary>
        public static bool operator ==(Uuid? lhs, Uuid? rhs) => lhs?.Equals(rhs) ?? (lhs is null && rhs is null);

        public static bool operator !=(Uuid? lhs, Uuid? rhs) => lhs is null ? rhs is not null : !lhs.Equals(rhs);

        private static bool ValidByteLength(int length)
        {
            switch (length)
            {
                case 2:
                case 4:
                case 16:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Reports equality and, for equal lengths, the first byte difference; unequal lengths give
        /// false and a null result.
        /// </summary>
        private static bool FastArrayCompare(byte[] a1, byte[] a2, out int? compareResultIfSameLength)
        {
            compareResultIfSameLength = default;

            if (a1.Length == a2.Length)
            {
                compareResultIfSameLength = 0;

                for (int i = 0; i < a1.Length; ++i)
                {
                    int compareResult = a1[i] - a2[i];
                    if (compareResult != 0)
                    {
                        compareResultIfSameLength = compareResult;
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Converts a UUID string representation to a Uuid bytes instance.
        /// </summary>
        /// <param name="uuidAsString">
        /// Format: FD4EE0E5-891A-4852-8347-F69147BF137D. The conversion is not case sensitive
        /// </param>
        /// <returns>A <see cref="Uuid"/> instance representing the string.</returns>
        public static Uuid ParseFromHexString(string uuidAsString, char? delimiter = '-')
        {
            if (string.IsNullOrEmpty(uuidAsString))
            {
                throw new System.ArgumentNullException(nameof(uuidAsString));
            }

            return new Uuid(uuidAsString.GetBytesFromHexString(delimiter));
        }

        /// <summary>
        /// Any exception during parsing gives false and a null uuid.
        /// </summary>
        public static bool TryParse(string uuidStringInBigEndianOrder, out Uuid? uuid)
        {
            uuid = null;

            try
            {
                uuid = ParseFromHexString(uuidStringInBigEndianOrder, '-');
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
