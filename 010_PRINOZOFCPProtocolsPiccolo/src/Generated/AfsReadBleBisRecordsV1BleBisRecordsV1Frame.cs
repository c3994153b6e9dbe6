/*
 * Maps a fixed 68-byte record onto ten fields: a flag byte, an address type, seven byte-array
 * fields of fixed length and a trailing age byte. FromBytes slices a record into a tuple. The
 * constructor checks the exact field lengths and keeps the raw slice for GetBytes. ToBytes writes
 * the same layout back with padding, and ArrayFromBytes cuts a buffer into consecutive 68-byte
 * frames. Equals, GetHashCode and ToString all work on the decoded field values, not on the raw
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{

    internal  class AfsReadBleBisRecordsV1BleBisRecordsV1Frame : IAfsReadBleBisRecordsV1BleBisRecordsV1Frame
    {
        /// <summary>
        /// The slice the frame was built from, kept as it is so GetBytes can return the wire bytes.
        /// It is a view over the caller's array, so later writes to that array show through it.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Parses the slice with FromBytes, then requires every array field to have exactly its
        /// wire length, throwing ArgumentOutOfRangeException that names the field otherwise.
        /// FromBytes throws first when a field's range comes back shorter than its length.
        /// </summary>
        public AfsReadBleBisRecordsV1BleBisRecordsV1Frame(ArraySegment<byte> rawBytes)
        {
            var bytes = AfsReadBleBisRecordsV1BleBisRecordsV1Frame.FromBytes(rawBytes);
            this._rawBytes = rawBytes;

            Encrypted = bytes.Item1;
            AddressType = bytes.Item2;
            Address = bytes.Item3;
            BroadcastId = bytes.Item4;
            BroadcastCode = bytes.Item5;
            Name = bytes.Item6;
            ProductId = bytes.Item7;
            // FromBytes returns a ten-element tuple, so C# places the eighth to tenth values in
            // Rest.
            ProductVersion = bytes.Rest.Item1;
            VendorId = bytes.Rest.Item2;
            Age = bytes.Rest.Item3;

            // FromBytes only rejects ranges that are too short; these checks demand each field's
            // exact length, e.g. an Address of 5 bytes throws here with the count 5 in the
            // message.
            if (Address.Count != 6)
            {
                throw new ArgumentOutOfRangeException(nameof(Address), FormattableString.Invariant($"Invalid data length of '{Address.Count}'. The buffer should have at least 6 byte(s) and at most 6 byte(s)."));
            }

            if (BroadcastId.Count != 4)
            {
                throw new ArgumentOutOfRangeException(nameof(BroadcastId), FormattableString.Invariant($"Invalid data length of '{BroadcastId.Count}'. The buffer should have at least 4 byte(s) and at most 4 byte(s)."));
            }

            if (BroadcastCode.Count != 16)
            {
                throw new ArgumentOutOfRangeException(nameof(BroadcastCode), FormattableString.Invariant($"Invalid data length of '{BroadcastCode.Count}'. The buffer should have at least 16 byte(s) and at most 16 byte(s)."));
            }

            if (Name.Count != 31)
            {
                throw new ArgumentOutOfRangeException(nameof(Name), FormattableString.Invariant($"Invalid data length of '{Name.Count}'. The buffer should have at least 31 byte(s) and at most 31 byte(s)."));
            }

            if (ProductId.Count != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(ProductId), FormattableString.Invariant($"Invalid data length of '{ProductId.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            }

            if (ProductVersion.Count != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(ProductVersion), FormattableString.Invariant($"Invalid data length of '{ProductVersion.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            }

            if (VendorId.Count != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(VendorId), FormattableString.Invariant($"Invalid data length of '{VendorId.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            }
        }

        /// <summary>Data field</summary>
        public bool Encrypted { get; }

        /// <summary>Data field</summary>
        public byte AddressType { get; }

        /// <summary>Data field</summary>
        public IReadOnlyList<byte> Address { get; }

        /// <summary>Data field</summary>
        public IReadOnlyList<byte> BroadcastId { get; }

        /// <summary>Data field</summary>
        public IReadOnlyList<byte> BroadcastCode { get; }

        /// <summary>Data field</summary>
        public IReadOnlyList<byte> Name { get; }

        /// <summary>Data field</summary>
        public IReadOnlyList<byte> ProductId { get; }

        /// <summary>Data field</summary>
        public IReadOnlyList<byte> ProductVersion { get; }

        /// <summary>Data field</summary>
        public IReadOnlyList<byte> VendorId { get; }

        /// <summary>Data field</summary>
        public byte Age { get; }

        /// <summary>
        /// Builds one record from field values in the layout FromBytes reads: flag byte at 0,
        /// address type at 1, address at 2, broadcast id at 8, broadcast code at 12, name at 28, a
        /// zero byte at 59, product id at 60, product version at 62, vendor id at 64 and age at 66.
        /// Each array argument must have its exact length, or ArgumentOutOfRangeException is thrown
        /// before anything is returned.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(
            bool encrypted,
            byte addressType,
            IReadOnlyList<byte> address,
            IReadOnlyList<byte> broadcastId,
            IReadOnlyList<byte> broadcastCode,
            IReadOnlyList<byte> name,
            IReadOnlyList<byte> productId,
            IReadOnlyList<byte> productVersion,
            IReadOnlyList<byte> vendorId,
            byte age)
        {
            var result = new List<byte>();
            {
                // Only bit 0 carries Encrypted; the other seven bits of the first byte are written
                // as zero.
                byte temp = 0;
                if (encrypted)
                {
                    temp |= 1;
                }

                {

                    result.Add(temp);
                }

            }
            result.Add(addressType);
            if (address.Count != 6)
            {
                throw new ArgumentOutOfRangeException(nameof(address), FormattableString.Invariant($"Invalid data length of '{address.Count}'. The buffer should have at least 6 byte(s) and at most 6 byte(s)."));
            }

            result.AddRange(address);

            if (address.Count < 1)
            {
                result.AddRange(new byte[1 - address.Count * 6]);
            }
            if (broadcastId.Count != 4)
            {
                throw new ArgumentOutOfRangeException(nameof(broadcastId), FormattableString.Invariant($"Invalid data length of '{broadcastId.Count}'. The buffer should have at least 4 byte(s) and at most 4 byte(s)."));
            }

            result.AddRange(broadcastId);

            if (broadcastId.Count < 1)
            {
                result.AddRange(new byte[1 - broadcastId.Count * 4]);
            }
            if (broadcastCode.Count != 16)
            {
                throw new ArgumentOutOfRangeException(nameof(broadcastCode), FormattableString.Invariant($"Invalid data length of '{broadcastCode.Count}'. The buffer should have at least 16 byte(s) and at most 16 byte(s)."));
            }

            result.AddRange(broadcastCode);

            if (broadcastCode.Count < 1)
            {
                result.AddRange(new byte[1 - broadcastCode.Count * 16]);
            }
            if (name.Count != 31)
            {
                throw new ArgumentOutOfRangeException(nameof(name), FormattableString.Invariant($"Invalid data length of '{name.Count}'. The buffer should have at least 31 byte(s) and at most 31 byte(s)."));
            }

            result.AddRange(name);

            if (name.Count < 1)
            {
                result.AddRange(new byte[1 - name.Count * 31]);
            }
            // Position 59, between name and product id, is written as zero; FromBytes skips it, so
            // no field reads it back.
            result.Add(0x00/* Placeholder */);
            if (productId.Count != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(productId), FormattableString.Invariant($"Invalid data length of '{productId.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            }

            result.AddRange(productId);

            if (productId.Count < 1)
            {
                result.AddRange(new byte[1 - productId.Count * 2]);
            }
            if (productVersion.Count != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(productVersion), FormattableString.Invariant($"Invalid data length of '{productVersion.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            }

            result.AddRange(productVersion);

            if (productVersion.Count < 1)
            {
                result.AddRange(new byte[1 - productVersion.Count * 2]);
            }
            if (vendorId.Count != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(vendorId), FormattableString.Invariant($"Invalid data length of '{vendorId.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            }

            result.AddRange(vendorId);

            if (vendorId.Count < 1)
            {
                result.AddRange(new byte[1 - vendorId.Count * 2]);
            }
            // Age lands at position 66, which brings the record to 67 bytes.
            result.Add(age);

            // With the fixed field lengths enforced above, this padding always adds exactly one
            // zero byte at position 67. That gives the 68-byte stride that ArrayFromBytes and the
            // response length rely on.
            if (result.Count < 68)
            {
                result.AddRange(new byte[68 - result.Count]);
            }
            return result;
        }

        /// <summary>
        /// Reads one record's fields at fixed positions relative to the slice's Offset. Each array
        /// field is taken with TakeRange and copied by ToArray, so the returned arrays don't share
        /// the slice's storage. A range that comes back shorter than its field throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static (bool /* encrypted */, byte /* addressType */, IReadOnlyList<byte> /* address */, IReadOnlyList<byte> /* broadcastId */, IReadOnlyList<byte> /* broadcastCode */, IReadOnlyList<byte> /* name */, IReadOnlyList<byte> /* productId */, IReadOnlyList<byte> /* productVersion */, IReadOnlyList<byte> /* vendorId */, byte /* age */) FromBytes(
            ArraySegment<byte> bytes)
        {

            // Only bit 0 of the first byte is tested; e.g. 0x03 and 0x01 both decode as Encrypted
            // true.
            var encrypted = (bytes.Array[bytes.Offset + 0] & 1) != 0;

            var addressType = bytes.Array[bytes.Offset + 1];

            byte[] address;
            // The two positions are 6 apart, the address length, and each later range starts where
            // the previous one stops, up to the name.
            var addressResult = bytes.TakeRange<byte>(2, 8).ToArray();
            if (addressResult.Length < 6)
            {
                throw new ArgumentOutOfRangeException(paramName: nameof(address), FormattableString.Invariant($"Bytes count is less than expected array length 6."));
            }

            byte[] broadcastId;
            var broadcastIdResult = bytes.TakeRange<byte>(8, 12).ToArray();
            if (broadcastIdResult.Length < 4)
            {
                throw new ArgumentOutOfRangeException(paramName: nameof(broadcastId), FormattableString.Invariant($"Bytes count is less than expected array length 4."));
            }

            byte[] broadcastCode;
            var broadcastCodeResult = bytes.TakeRange<byte>(12, 28).ToArray();
            if (broadcastCodeResult.Length < 16)
            {
                throw new ArgumentOutOfRangeException(paramName: nameof(broadcastCode), FormattableString.Invariant($"Bytes count is less than expected array length 16."));
            }

            byte[] name;
            // Name spans 31 positions starting at 28; position 59 is left out, so product id
            // starts at 60.
            var nameResult = bytes.TakeRange<byte>(28, 59).ToArray();
            if (nameResult.Length < 31)
            {
                throw new ArgumentOutOfRangeException(paramName: nameof(name), FormattableString.Invariant($"Bytes count is less than expected array length 31."));
            }

            byte[] productId;
            var productIdResult = bytes.TakeRange<byte>(60, 62).ToArray();
            if (productIdResult.Length < 2)
            {
                throw new ArgumentOutOfRangeException(paramName: nameof(productId), FormattableString.Invariant($"Bytes count is less than expected array length 2."));
            }

            byte[] productVersion;
            var productVersionResult = bytes.TakeRange<byte>(62, 64).ToArray();
            if (productVersionResult.Length < 2)
            {
                throw new ArgumentOutOfRangeException(paramName: nameof(productVersion), FormattableString.Invariant($"Bytes count is less than expected array length 2."));
            }

            byte[] vendorId;
            var vendorIdResult = bytes.TakeRange<byte>(64, 66).ToArray();
            if (vendorIdResult.Length < 2)
            {
                throw new ArgumentOutOfRangeException(paramName: nameof(vendorId), FormattableString.Invariant($"Bytes count is less than expected array length 2."));
            }

            // Age sits at position 66; position 67 is the padding byte ToBytes adds and is never
            // read.
            var age = bytes.Array[bytes.Offset + 66];

            return (encrypted, addressType, addressResult, broadcastIdResult, broadcastCodeResult, nameResult, productIdResult, productVersionResult, vendorIdResult, age);
        }

        /// <summary>
        /// Cuts a buffer into 68-byte records in order and drops a trailing remainder shorter than
        /// a record. E.g. 140 bytes give two frames, starting at positions 0 and 68, and the last 4
        /// bytes are ignored. An empty buffer gives an empty array.
        /// </summary>
        public static IAfsReadBleBisRecordsV1BleBisRecordsV1Frame[] ArrayFromBytes(
            ArraySegment<byte> bytes)
        {
            // Integer division sizes the array to the number of whole records, so the loop fills
            // every slot.
            var results = new AfsReadBleBisRecordsV1BleBisRecordsV1Frame[bytes.Count / 68];
            var index = 0;
            for (int i = 0; i < bytes.Count; i = i + 68)
            {
                // Stops at a partial last record; without this, the 68-byte slice below would
                // reach past the segment's Count.
                if (bytes.Count - i < 68)
                {
                    break;
                }
                // Each frame wraps a slice of the same underlying array rather than a copy, so its
                // GetBytes returns bytes of the caller's buffer.
                results[index++] = new AfsReadBleBisRecordsV1BleBisRecordsV1Frame(new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 68));
            }
            return results;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (!(obj is AfsReadBleBisRecordsV1BleBisRecordsV1Frame other))
            {
                return false;
            }

            // Array fields are compared element by element, so they match by content.
            return Equals(Encrypted, other.Encrypted)
                && Equals(AddressType, other.AddressType)
                && Address.SequenceEqual(other.Address)
                && BroadcastId.SequenceEqual(other.BroadcastId)
                && BroadcastCode.SequenceEqual(other.BroadcastCode)
                && Name.SequenceEqual(other.Name)
                && ProductId.SequenceEqual(other.ProductId)
                && ProductVersion.SequenceEqual(other.ProductVersion)
                && VendorId.SequenceEqual(other.VendorId)
                && Equals(Age, other.Age)
                ;
        }

        /// <summary>
        /// Combines the same ten fields Equals compares by XORing each field's hash times 397. Byte
        /// fields are hashed through EnumerableExtensions.GetHashCode, and unchecked lets the
        /// multiplication wrap instead of throwing on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            return
                0
                ^ (Encrypted.GetHashCode() * 397)
                ^ (AddressType.GetHashCode() * 397)
                ^ unchecked(EnumerableExtensions.GetHashCode<byte>(Address) * 397)
                ^ unchecked(EnumerableExtensions.GetHashCode<byte>(BroadcastId) * 397)
                ^ unchecked(EnumerableExtensions.GetHashCode<byte>(BroadcastCode) * 397)
                ^ unchecked(EnumerableExtensions.GetHashCode<byte>(Name) * 397)
                ^ unchecked(EnumerableExtensions.GetHashCode<byte>(ProductId) * 397)
                ^ unchecked(EnumerableExtensions.GetHashCode<byte>(ProductVersion) * 397)
                ^ unchecked(EnumerableExtensions.GetHashCode<byte>(VendorId) * 397)
                ^ (Age.GetHashCode() * 397)
                ;
        }

        /// <summary>
        /// Lists every field in declaration order. Each array field is shown as its count in
        /// brackets, followed by its bytes as formatted by ToHexString with a space argument.
        /// </summary>
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder(nameof(AfsReadBleBisRecordsV1BleBisRecordsV1Frame) + "(");
            builder.Append($"{nameof(Encrypted)}: {this.Encrypted}");
            builder.Append($", {nameof(AddressType)}: {this.AddressType}");
            builder.Append($", {nameof(Address)}: [{this.Address.Count}] {this.Address.ToHexString(" ")}");
            builder.Append($", {nameof(BroadcastId)}: [{this.BroadcastId.Count}] {this.BroadcastId.ToHexString(" ")}");
            builder.Append($", {nameof(BroadcastCode)}: [{this.BroadcastCode.Count}] {this.BroadcastCode.ToHexString(" ")}");
            builder.Append($", {nameof(Name)}: [{this.Name.Count}] {this.Name.ToHexString(" ")}");
            builder.Append($", {nameof(ProductId)}: [{this.ProductId.Count}] {this.ProductId.ToHexString(" ")}");
            builder.Append($", {nameof(ProductVersion)}: [{this.ProductVersion.Count}] {this.ProductVersion.ToHexString(" ")}");
            builder.Append($", {nameof(VendorId)}: [{this.VendorId.Count}] {this.VendorId.ToHexString(" ")}");
            builder.Append($", {nameof(Age)}: {this.Age}");

            builder.Append(")");

            return builder.ToString();
        }

        /// <summary>
        /// Returns the slice passed to the constructor, not a fresh encoding of the fields.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
