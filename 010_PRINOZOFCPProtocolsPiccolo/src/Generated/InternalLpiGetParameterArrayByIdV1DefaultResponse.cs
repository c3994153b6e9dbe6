/*
 * Parses and writes the generic layout of an LpiGetParameterArrayByIdV1 reply. Bit 0 of the first
 * byte is the error flag and bit 1 is the signed flag. Bytes 1–2 hold the element count
 * big-endian, byte 3 holds the bit width, and a packed values block follows. The constructor
 * decodes through FromBytes, keeps only the bytes it consumed for GetBytes and ToString, and
 * returns the rest to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalLpiGetParameterArrayByIdV1DefaultResponse : IInternalLpiGetParameterArrayByIdV1DefaultResponse
    {
        /// <summary>
        /// Holds only the slice of the input this response consumed; trailing bytes are not part of
        /// it.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public InternalLpiGetParameterArrayByIdV1DefaultResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (error, signed, elementsRead, bitWidth, values) = FromBytes(rawBytes, out remainingBytes);
            // When bytes remain, the slice length is the distance from the input's start to where
            // the remainder begins. For example, input at offset 10 with the remainder at offset
            // 18 keeps 8 bytes; this relies on the remainder lying in the same array.
            _rawBytes = remainingBytes.Count > 0 ?
                new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) :
                rawBytes;

            Error = error;
            Signed = signed;
            ElementsRead = elementsRead;
            BitWidth = bitWidth;
            Values = values;

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(ElementsRead, nameof(ElementsRead), ushort.MinValue, ushort.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BitWidth, nameof(BitWidth), byte.MinValue, byte.MaxValue);
        }

        public bool Error
        {
            get;
        }

        public bool Signed
        {
            get;
        }

        public ushort ElementsRead
        {
            get;
        }

        public byte BitWidth
        {
            get;
        }

        public IReadOnlyList<byte> Values
        {
            get;
        }

        public static IReadOnlyList<byte> ToBytes(
            bool error,
            bool signed,
            ushort elementsRead,
            byte bitWidth,
            IReadOnlyList<byte> values)
        {
            var data = new List<byte>();
            byte statusByte = 0x00;
            if (error)
            {
                statusByte |= 0x01;
            }
            if (signed)
            {
                statusByte |= 0x02;
            }
            data.Add(statusByte);
            data.AddRange(elementsRead.ToBigEndianBytes(2));
            data.AddRange(bitWidth.ToBigEndianBytes(1));
            data.AddRange(values);

            // Keeps the output at least the 4-byte header length that FromBytes requires.
            if (data.Count < 4)
            {
                data.AddRange(new byte[4 - data.Count]);
            }

            return data;
        }

        public static (bool error, bool signed, ushort elementsRead, byte bitWidth, IReadOnlyList<byte> values) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 4)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for LpiGetParameterArrayByIdV1");
            }
            var error = (bytes.Array[bytes.Offset] & 0x01) != 0;
            var signed = (bytes.Array[bytes.Offset] & 0x02) != 0;
            var elementsRead = bytes.GetUInt16(1, true);
            var bitWidth = bytes.Array[bytes.Offset + 3];
            // Values occupy elementsRead * bitWidth bits rounded up to whole bytes: 3 elements of
            // 12 bits are 36 bits, so (36 + 7) / 8 = 5 bytes. The product is at most 65535 * 255,
            // which fits in an int.
            var values = bytes.Count < 4 + ((elementsRead * bitWidth + 7) / 8) ? Array.Empty<byte>() :
                bytes.Skip(4).Take((elementsRead * bitWidth + 7) / 8).ToArray();
            // A payload too short for the values block produced an empty array above, so this
            // throws unless zero bytes were expected.
            if (values.Length < (elementsRead * bitWidth + 7) / 8)
            {
                throw new ArgumentOutOfRangeException(nameof(values),
                    $"Bytes count is less than expected array length ((elementsRead * bitWidth) + 7) / 8.");
            }
            // Bytes after the 4-byte header and the values block are returned as the remainder.
            remainingBytes = bytes.Count > 4 + values.Length ? bytes.Skip(4 + values.Length) : PiccoloProtocolExtensions.EmptyByteArray;
            return (error, signed, elementsRead, bitWidth, values);
        }

        public override string ToString()
        {
            var sb = new StringBuilder("LpiGetParameterArrayByIdV1DefaultResponse(");
            sb.Append($"Error: {Error}");
            sb.Append($", Signed: {Signed}");
            sb.Append($", ElementsRead: {ElementsRead}");
            sb.Append($", BitWidth: {BitWidth}");
            sb.Append($", Values: [{Values.Count}] {Values.ToHexString(" ")}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
