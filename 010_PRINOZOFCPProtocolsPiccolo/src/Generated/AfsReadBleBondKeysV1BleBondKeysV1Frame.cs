/*
 * Maps one fixed 70-byte bonding record to typed fields and back. FromBytes slices the record at
 * fixed offsets into a tuple, with the five trailing fields grouped in a nested options tuple. The
 * constructor copies that tuple into properties, then checks value ranges and exact field lengths.
 * ToBytes writes the same layout from separate arguments, and ArrayFromBytes splits a buffer into
 * consecutive records. Equals, GetHashCode and ToString work on the decoded fields, while GetBytes
 * returns the input segment itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadBleBondKeysV1BleBondKeysV1Frame : IAfsReadBleBondKeysV1BleBondKeysV1Frame
    {
        /// <summary>
        /// Exact record size: one bit-field byte, 2 HashCounter, 1 AddressType, 6 Address, 1
        /// DeviceType, 1 SecurityLevel, 16 Ltk, 16 Irk, 2 EncryptedDiversifier, 8 RandomNumber and
        /// 16 CccBitArray bytes, which total 70.
        /// </summary>
        public const int MinLengthInBytes = 70;

        /// <summary>
        /// Holds the segment passed in; the struct refers to the caller's array, so GetBytes
        /// exposes those same bytes.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public AfsReadBleBondKeysV1BleBondKeysV1Frame(ArraySegment<byte> rawBytes)
        {
            // Any short slice makes FromBytes throw here, before any property is assigned.
            var result = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            SequenceNumber = result.sequenceNumber;
            IsDeleted = result.isDeleted;
            HashCounter = result.hashCounter;
            AddressType = result.addressType;
            Address = result.address;
            DeviceType = result.deviceType;
            SecurityLevel = result.securityLevel;
            Ltk = result.options.ltk;
            Irk = result.options.irk;
            EncryptedDiversifier = result.options.encryptedDiversifier;
            RandomNumber = result.options.randomNumber;
            CccBitArray = result.options.cccBitArray;

            // FromBytes masks these values, so input decoded through it always falls within 0..15
            // and 0..1.
            SequenceNumber.ThrowIfOutOfBounds(nameof(SequenceNumber), 0x0, 0xF);
            IsDeleted.ThrowIfOutOfBounds(nameof(IsDeleted), 0x0, 0x1);
            // These checks require each list to have exactly its field size, where FromBytes only
            // rejected slices that were too short.
            if (HashCounter.Count != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(HashCounter), $"Invalid data length of '{HashCounter.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s).");
            }

            if (Address.Count != 6)
            {
                throw new ArgumentOutOfRangeException(nameof(Address), $"Invalid data length of '{Address.Count}'. The buffer should have at least 6 byte(s) and at most 6 byte(s).");
            }

            if (Ltk.Count != 16)
            {
                throw new ArgumentOutOfRangeException(nameof(Ltk), $"Invalid data length of '{Ltk.Count}'. The buffer should have at least 16 byte(s) and at most 16 byte(s).");
            }

            if (Irk.Count != 16)
            {
                throw new ArgumentOutOfRangeException(nameof(Irk), $"Invalid data length of '{Irk.Count}'. The buffer should have at least 16 byte(s) and at most 16 byte(s).");
            }

            if (EncryptedDiversifier.Count != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(EncryptedDiversifier), $"Invalid data length of '{EncryptedDiversifier.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s).");
            }

            if (RandomNumber.Count != 8)
            {
                throw new ArgumentOutOfRangeException(nameof(RandomNumber), $"Invalid data length of '{RandomNumber.Count}'. The buffer should have at least 8 byte(s) and at most 8 byte(s).");
            }

            if (CccBitArray.Count != 16)
            {
                throw new ArgumentOutOfRangeException(nameof(CccBitArray), $"Invalid data length of '{CccBitArray.Count}'. The buffer should have at least 16 byte(s) and at most 16 byte(s).");
            }
        }

        #region Constructing

        /// <summary>
        /// Low four bits of byte 0.
        /// </summary>
        public byte SequenceNumber { get; }

        /// <summary>
        /// Bit 4 of byte 0, either 0 or 1.
        /// </summary>
        public byte IsDeleted { get; }

        /// <summary>
        /// Bytes 1 and 2.
        /// </summary>
        public IReadOnlyList<byte> HashCounter { get; }

        /// <summary>
        /// Byte 3.
        /// </summary>
        public byte AddressType { get; }

        /// <summary>
        /// Bytes 4 to 9.
        /// </summary>
        public IReadOnlyList<byte> Address { get; }

        /// <summary>
        /// Byte 10, cast to the enum without checking that the value is a defined member.
        /// </summary>
        public PairedDeviceCategories DeviceType { get; }

        /// <summary>
        /// Byte 11.
        /// </summary>
        public byte SecurityLevel { get; }

        /// <summary>
        /// Bytes 12 to 27.
        /// </summary>
        public IReadOnlyList<byte> Ltk { get; }

        /// <summary>
        /// Bytes 28 to 43.
        /// </summary>
        public IReadOnlyList<byte> Irk { get; }

        /// <summary>
        /// Bytes 44 and 45.
        /// </summary>
        public IReadOnlyList<byte> EncryptedDiversifier { get; }

        /// <summary>
        /// Bytes 46 to 53.
        /// </summary>
        public IReadOnlyList<byte> RandomNumber { get; }

        /// <summary>
        /// Bytes 54 to 69, the last of the 70.
        /// </summary>
        public IReadOnlyList<byte> CccBitArray { get; }

        /// <summary>
        /// Encodes the fields in the same order and at the same offsets that FromBytes reads. It
        /// throws ArgumentOutOfRangeException when any list has the wrong length, and gives 70
        /// bytes when every list has its exact size.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(byte sequenceNumber, byte isDeleted, IReadOnlyList<byte> hashCounter, byte addressType, IReadOnlyList<byte> address, PairedDeviceCategories deviceType, byte securityLevel, IReadOnlyList<byte> ltk, IReadOnlyList<byte> irk, IReadOnlyList<byte> encryptedDiversifier, IReadOnlyList<byte> randomNumber, IReadOnlyList<byte> cccBitArray)
        {
            var data = new List<byte>();

            // Bit field offsets are anchored at bit 0 of each rspective bytes.
            var concatenatedBitField = (byte)0x00;
            // Values are ORed in without masking, so sequenceNumber must stay within 0..15 and
            // isDeleted within 0..1 for the two fields to stay apart. For example, sequenceNumber
            // 5 with isDeleted 1 gives 0x15.
            concatenatedBitField |= sequenceNumber;
            concatenatedBitField |= (byte)(isDeleted << 4);
            data.Add(concatenatedBitField);

            // Each list is checked before it is appended, so a wrongly sized field cannot shift
            // the bytes that follow it.
            if (hashCounter.Count != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(hashCounter), $"Invalid data length of '{hashCounter.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s).");
            }
            data.AddRange(hashCounter);
            // If the response does not provide enough length then pad it
            if (hashCounter.Count < 1)
            {
                data.AddRange(new byte[1 - hashCounter.Count * 2]);
            }
            data.Add(addressType);

            if (address.Count != 6)
            {
                throw new ArgumentOutOfRangeException(nameof(address), $"Invalid data length of '{address.Count}'. The buffer should have at least 6 byte(s) and at most 6 byte(s).");
            }
            data.AddRange(address);
            // If the response does not provide enough length then pad it
            if (address.Count < 1)
            {
                data.AddRange(new byte[1 - address.Count * 6]);
            }
            // The enum's numeric value becomes the single byte at offset 10.
            data.AddRange(((int)deviceType).ToBigEndianBytes(1));
            data.Add(securityLevel);

            if (ltk.Count != 16)
            {
                throw new ArgumentOutOfRangeException(nameof(ltk), $"Invalid data length of '{ltk.Count}'. The buffer should have at least 16 byte(s) and at most 16 byte(s).");
            }
            data.AddRange(ltk);
            // If the response does not provide enough length then pad it
            if (ltk.Count < 1)
            {
                data.AddRange(new byte[1 - ltk.Count * 16]);
            }

            if (irk.Count != 16)
            {
                throw new ArgumentOutOfRangeException(nameof(irk), $"Invalid data length of '{irk.Count}'. The buffer should have at least 16 byte(s) and at most 16 byte(s).");
            }
            data.AddRange(irk);
            // If the response does not provide enough length then pad it
            if (irk.Count < 1)
            {
                data.AddRange(new byte[1 - irk.Count * 16]);
            }

            if (encryptedDiversifier.Count != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(encryptedDiversifier), $"Invalid data length of '{encryptedDiversifier.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s).");
            }
            data.AddRange(encryptedDiversifier);
            // If the response does not provide enough length then pad it
            if (encryptedDiversifier.Count < 1)
            {
                data.AddRange(new byte[1 - encryptedDiversifier.Count * 2]);
            }

            if (randomNumber.Count != 8)
            {
                throw new ArgumentOutOfRangeException(nameof(randomNumber), $"Invalid data length of '{randomNumber.Count}'. The buffer should have at least 8 byte(s) and at most 8 byte(s).");
            }
            data.AddRange(randomNumber);
            // If the response does not provide enough length then pad it
            if (randomNumber.Count < 1)
            {
                data.AddRange(new byte[1 - randomNumber.Count * 8]);
            }

            if (cccBitArray.Count != 16)
            {
                throw new ArgumentOutOfRangeException(nameof(cccBitArray), $"Invalid data length of '{cccBitArray.Count}'. The buffer should have at least 16 byte(s) and at most 16 byte(s).");
            }
            data.AddRange(cccBitArray);
            // If the response does not provide enough length then pad it

            if (data.Count < MinLengthInBytes)
            {
                // Zero-pads to 70 bytes; the fields above already total 70 when deviceType encodes
                // to one byte.
                data.AddRange(new byte[MinLengthInBytes - data.Count]);
            }

            return data;
        }

        /// <summary>
        /// Reads the bit fields and single-byte fields straight from the underlying array at the
        /// segment offset. Each multi-byte field is sliced with TakeRange into a new array, and the
        /// method throws when a slice comes back shorter than its field.
        /// </summary>
        public static (byte sequenceNumber, byte isDeleted, IReadOnlyList<byte> hashCounter, byte addressType, IReadOnlyList<byte> address, PairedDeviceCategories deviceType, byte securityLevel, (IReadOnlyList<byte> ltk, IReadOnlyList<byte> irk, IReadOnlyList<byte> encryptedDiversifier, IReadOnlyList<byte> randomNumber, IReadOnlyList<byte> cccBitArray) options) FromBytes(ArraySegment<byte> bytes)
        {
            // Bit field offsets are anchored at bit 0 of each rspective bytes.
            var sequenceNumber = (byte)(bytes.Array[bytes.Offset + 0x0] & 0x0F);
            // Masking with 0x10 and shifting by 4 isolates bit 4; byte 0x15 gives isDeleted 1 and
            // sequenceNumber 5.
            var isDeleted = (byte)((bytes.Array[bytes.Offset + 0x0] & 0x10) >> 4);

            // TakeRange is given start and end offsets, so (1, 3) covers the two bytes at 1 and 2,
            // matching the length check below.
            var hashCounter = bytes.TakeRange(1, 3).ToArray();
            if (hashCounter.Length < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(hashCounter), $"Bytes count is less than expected array length {2}.");
            }

            var addressType = bytes.Array[bytes.Offset + 0x3];
            var address = bytes.TakeRange(4, 10).ToArray();
            if (address.Length < 6)
            {
                throw new ArgumentOutOfRangeException(nameof(address), $"Bytes count is less than expected array length {6}.");
            }

            var deviceType = (PairedDeviceCategories)bytes.Array[bytes.Offset + 0xA];
            var securityLevel = bytes.Array[bytes.Offset + 0xB];

            var ltk = bytes.TakeRange(12, 28).ToArray();
            if (ltk.Length < 16)
            {
                throw new ArgumentOutOfRangeException(nameof(ltk), $"Bytes count is less than expected array length {16}.");
            }

            var irk = bytes.TakeRange(28, 44).ToArray();
            if (irk.Length < 16)
            {
                throw new ArgumentOutOfRangeException(nameof(irk), $"Bytes count is less than expected array length {16}.");
            }

            var encryptedDiversifier = bytes.TakeRange(44, 46).ToArray();
            if (encryptedDiversifier.Length < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(encryptedDiversifier), $"Bytes count is less than expected array length {2}.");
            }

            var randomNumber = bytes.TakeRange(46, 54).ToArray();
            if (randomNumber.Length < 8)
            {
                throw new ArgumentOutOfRangeException(nameof(randomNumber), $"Bytes count is less than expected array length {8}.");
            }

            var cccBitArray = bytes.TakeRange(54, 70).ToArray();
            if (cccBitArray.Length < 16)
            {
                throw new ArgumentOutOfRangeException(nameof(cccBitArray), $"Bytes count is less than expected array length {16}.");
            }

            // The five trailing fields travel as a nested tuple, which the constructor reads
            // through result.options.
            return (sequenceNumber, isDeleted, hashCounter, addressType, address, deviceType, securityLevel, (ltk, irk, encryptedDiversifier, randomNumber, cccBitArray));
        }

        /// <summary>
        /// Splits a buffer into as many whole 70-byte records as fit; each frame gets its own
        /// 70-byte segment over the same array.
        /// </summary>
        public static IAfsReadBleBondKeysV1BleBondKeysV1Frame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // Integer division drops a trailing partial record: 145 bytes give 2 slots, and the
            // last 5 bytes are ignored.
            var result = new AfsReadBleBondKeysV1BleBondKeysV1Frame[bytes.Count / MinLengthInBytes];

            var arrIndex = 0;

            for (var loop = 0; loop < bytes.Count; loop += MinLengthInBytes)
            {
                // Stopping at a partial record keeps arrIndex within the array length computed
                // above.
                if (bytes.Count - loop < MinLengthInBytes)
                {
                    // We don't have enough bytes for that element. This can only happen in there have remaining bytes,
                    // and the previous loop's GetFromBytes should have consumed enough bytes for the next serialisation
                    // to succeed.
                    break;
                }

                // One array item was read so we advanced number of read bytes according to the current result
                result[arrIndex++] = new AfsReadBleBondKeysV1BleBondKeysV1Frame(new ArraySegment<byte>(bytes.Array, bytes.Offset + loop, MinLengthInBytes));
            }
            // A buffer that is empty or shorter than 70 bytes yields an empty array.
            return result;
        }
        #endregion

        #region Utils

        /// <inheritdoc cref="object.Equals(object)"/>
        public override bool Equals(object obj)
        {
            // The same instance short-circuits the field comparisons.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Other types, including null, are never equal; the pattern also binds the cast frame
            // for the comparisons below.
            if (!(obj is AfsReadBleBondKeysV1BleBondKeysV1Frame otherMessage))
            {
                return false;
            }

            // Collections are compared element by element.
            return Equals(SequenceNumber, otherMessage.SequenceNumber) &&
                Equals(IsDeleted, otherMessage.IsDeleted) &&
                HashCounter.SequenceEqual(otherMessage.HashCounter) &&
                Equals(AddressType, otherMessage.AddressType) &&
                Address.SequenceEqual(otherMessage.Address) &&
                Equals(DeviceType, otherMessage.DeviceType) &&
                Equals(SecurityLevel, otherMessage.SecurityLevel) &&
                Ltk.SequenceEqual(otherMessage.Ltk) &&
                Irk.SequenceEqual(otherMessage.Irk) &&
                EncryptedDiversifier.SequenceEqual(otherMessage.EncryptedDiversifier) &&
                RandomNumber.SequenceEqual(otherMessage.RandomNumber) &&
                CccBitArray.SequenceEqual(otherMessage.CccBitArray);
        }

        /// <inheritdoc cref="object.GetHashCode"/>
        public override int GetHashCode()
        {
            // Unchecked lets the products and XORs wrap on overflow rather than throw if overflow
            // checking is turned on for the build.
            unchecked
            {
                var result = 0;
                // Every field's hash is multiplied by the same 397 and XORed in, covering the same
                // fields that Equals compares.
                result = result ^ (SequenceNumber.GetHashCode() * 397);
                result = result ^ (IsDeleted.GetHashCode() * 397);
                result = result ^ (EnumerableExtensions.GetHashCode<byte>(HashCounter) * 397);
                result = result ^ (AddressType.GetHashCode() * 397);
                result = result ^ (EnumerableExtensions.GetHashCode<byte>(Address) * 397);
                result = result ^ (DeviceType.GetHashCode() * 397);
                result = result ^ (SecurityLevel.GetHashCode() * 397);
                result = result ^ (EnumerableExtensions.GetHashCode<byte>(Ltk) * 397);
                result = result ^ (EnumerableExtensions.GetHashCode<byte>(Irk) * 397);
                result = result ^ (EnumerableExtensions.GetHashCode<byte>(EncryptedDiversifier) * 397);
                result = result ^ (EnumerableExtensions.GetHashCode<byte>(RandomNumber) * 397);
                result = result ^ (EnumerableExtensions.GetHashCode<byte>(CccBitArray) * 397);
                return result;
            }
        }

        /// <inheritdoc cref="object.ToString"/>
        public override string ToString()
        {
            // Lists every decoded field; byte lists appear as their count followed by
            // space-separated hex.
            var stringBuilder = new StringBuilder("AfsReadBleBondKeysV1BleBondKeysV1Frame(");

            // Primitive fields
            stringBuilder.Append($"SequenceNumber: {SequenceNumber}");
            stringBuilder.Append($", IsDeleted: {IsDeleted}");

            // Collection fields
            stringBuilder.Append($", HashCounter: [{HashCounter.Count}] {HashCounter.ToHexString(" ")}");

            stringBuilder.Append($", AddressType: {AddressType}");


            // Collection fields
            stringBuilder.Append($", Address: [{Address.Count}] {Address.ToHexString(" ")}");

            // Field of enum type
            stringBuilder.Append($", DeviceType: {DeviceType}");

            stringBuilder.Append($", SecurityLevel: {SecurityLevel}");


            // Collection fields
            stringBuilder.Append($", Ltk: [{Ltk.Count}] {Ltk.ToHexString(" ")}");

            // Collection fields
            stringBuilder.Append($", Irk: [{Irk.Count}] {Irk.ToHexString(" ")}");

            // Collection fields
            stringBuilder.Append($", EncryptedDiversifier: [{EncryptedDiversifier.Count}] {EncryptedDiversifier.ToHexString(" ")}");

            // Collection fields
            stringBuilder.Append($", RandomNumber: [{RandomNumber.Count}] {RandomNumber.ToHexString(" ")}");

            // Collection fields
            stringBuilder.Append($", CccBitArray: [{CccBitArray.Count}] {CccBitArray.ToHexString(" ")}");

            stringBuilder.Append(")");

            return stringBuilder.ToString();
        }

        #endregion

        #region IAfsReadBleBondKeysV1BleBondKeysV1Frame implementation
        /// <inheritdoc cref="IAfsReadBleBondKeysV1BleBondKeysV1Frame"/> 
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
        #endregion
    }
}
