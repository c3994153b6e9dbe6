/*
 * Represents the version reply. DeviceClass, LpiFamily, Major and Minor are single bytes at
 * offsets 0 to 3, followed by a two-byte Identifier at offset 4, six bytes in all. The constructor
 * parses through FromBytes, keeps the six consumed bytes for GetBytes and ToString, and passes any
 * trailing bytes back to the caller. ToBytes writes the same layout, and ToString lists the fields
 * with a hex dump of the consumed bytes.
 */
using PRINOZO.Common.Extensions.System;
#pragma warning disable 1591
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    using System;
    using System.Collections.Generic;
    using System.Text;

    // Response 		Respone length: 6 		
    internal class LpiGetVersionV1Response : ILpiGetVersionV1Response
    {
        public byte DeviceClass { get; }

        public byte LpiFamily { get; }

        public byte Major { get; }

        public byte Minor { get; }

        public ushort Identifier { get; }

        #region rawBytes
        private readonly ArraySegment<byte> _rawBytes;
        #endregion

        public LpiGetVersionV1Response(
            ArraySegment<byte> rawBytes,
            out ArraySegment<byte> remainingBytes)
        {
            var (DeviceClass, LpiFamily, Major, Minor, Identifier) = FromBytes(rawBytes, out remainingBytes);

            {
                // When bytes follow, only the span from the input's start to the remainder's
                // offset is kept. Example: 9 bytes at offset 0 leave a remainder at offset 6, so 6
                // bytes are kept. With no remainder the input was exactly 6 bytes.
                _rawBytes = remainingBytes.Count > 0 ?
                new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, (remainingBytes.Offset - rawBytes.Offset)) : rawBytes;

            }

            this.DeviceClass = DeviceClass;
            this.LpiFamily = LpiFamily;
            this.Major = Major;
            this.Minor = Minor;
            this.Identifier = Identifier;

            {
                this.DeviceClass.ThrowIfOutOfBounds(nameof(this.DeviceClass), byte.MinValue, byte.MaxValue);

                this.LpiFamily.ThrowIfOutOfBounds(nameof(this.LpiFamily), byte.MinValue, byte.MaxValue);

                this.Major.ThrowIfOutOfBounds(nameof(this.Major), byte.MinValue, byte.MaxValue);

                this.Minor.ThrowIfOutOfBounds(nameof(this.Minor), byte.MinValue, byte.MaxValue);

                this.Identifier.ThrowIfOutOfBounds(nameof(this.Identifier), ushort.MinValue, ushort.MaxValue);

            }

        }

        // packed byte
        public static IReadOnlyList<byte> ToBytes(
            byte deviceClass,
            byte lpiFamily,
            byte major,
            byte minor,
            ushort identifier)
        {
            var retVal = new List<byte>();
            // Fields are appended in wire order. Example: class 1, family 2, major 3, minor 4 and
            // identifier 0x0506 give 01 02 03 04 05 06.
            retVal.AddRange(deviceClass.ToBigEndianBytes( 1));
            retVal.AddRange(lpiFamily.ToBigEndianBytes( 1));
            retVal.AddRange(major.ToBigEndianBytes( 1));
            retVal.AddRange(minor.ToBigEndianBytes( 1));
            retVal.AddRange(identifier.ToBigEndianBytes( 2));

            if (retVal.Count < 6)
            {
                retVal.AddRange(new byte[6 - retVal.Count]);
            }

            return retVal;
        }

        // packed byte
        public static (byte DeviceClass, byte LpiFamily, byte Major, byte Minor, ushort Identifier) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Six bytes are needed for all fields, so shorter input throws
            // ArgumentOutOfRangeException before any read.
            if (bytes.Count < 6)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for LpiGetVersionV1");
            }

            var deviceClass = bytes.Array[bytes.Offset];

            var lpiFamily = bytes.Array[bytes.Offset + 1];

            var major = bytes.Array[bytes.Offset + 2];

            var minor = bytes.Array[bytes.Offset + 3];

            // The identifier takes offsets 4 and 5, the two bytes ToBytes writes last.
            var identifier = bytes.GetUInt16( 4, true);

            // Only bytes beyond the sixth are returned as the remainder. Exactly six bytes leave
            // the shared empty array.
            remainingBytes = bytes.Count > 6 ? bytes.Skip( 6) : PiccoloProtocolExtensions.EmptyByteArray;

            return (deviceClass, lpiFamily, major, minor, identifier);

        }

        public override string ToString()
        {
            // nameof keeps the label in step with the class name.
            var retVal = new StringBuilder(nameof(LpiGetVersionV1Response));

            retVal.Append("(");

            retVal.Append($"DeviceClass: {this.DeviceClass}");

            retVal.Append($", LpiFamily: {this.LpiFamily}");

            retVal.Append($", Major: {this.Major}");

            retVal.Append($", Minor: {this.Minor}");

            retVal.Append($", Identifier: {this.Identifier}");

            retVal.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");

            retVal.Append(")");
            return retVal.ToString();
        }

        /// <summary>
        /// Returns the consumed six-byte slice, which still refers to the received array.
        /// </summary>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
