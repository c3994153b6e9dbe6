/*
 * Represents an LpiGetParameterArrayByIdV1 reply whose status byte has the error bit clear; it
 * carries the requested values. In the status byte, bit 0 is the zero error flag, bit 1 is the
 * signed flag, and bits 2–7 hold a signed six-bit FloatConversion from -32 to 31. Bytes 1–2 are
 * the big-endian element count and byte 3 is the bit width. A values block of (elementsRead *
 * bitWidth + 7) / 8 bytes follows. The constructor decodes through FromBytes and keeps only the
 * consumed bytes for GetBytes and ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalLpiGetParameterArrayByIdV1SuccessResponse : IInternalLpiGetParameterArrayByIdV1SuccessResponse
    {
        private readonly ArraySegment<byte> _rawBytes;

        public InternalLpiGetParameterArrayByIdV1SuccessResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (signed, floatConversion, elementsRead, bitWidth, values) = FromBytes(rawBytes, out remainingBytes);
            _rawBytes = remainingBytes.Count > 0 ?
                new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) :
                rawBytes;

            Signed = signed;
            FloatConversion = floatConversion;
            ElementsRead = elementsRead;
            BitWidth = bitWidth;
            Values = values;

            // These bounds are the range a signed six-bit field can hold, which is what FromBytes
            // extracts.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(FloatConversion, nameof(FloatConversion), (sbyte)-32, (sbyte)31);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(ElementsRead, nameof(ElementsRead), ushort.MinValue, ushort.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BitWidth, nameof(BitWidth), byte.MinValue, byte.MaxValue);
        }

        /// <summary>
        /// Constant false, so ToBytes leaves bit 0 clear and FromBytes rejects a status byte that
        /// has it set.
        /// </summary>
        public static bool Error => false;

        public bool Signed
        {
            get;
        }

        public sbyte FloatConversion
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
            bool signed,
            sbyte floatConversion,
            ushort elementsRead,
            byte bitWidth,
            IReadOnlyList<byte> values)
        {
            var data = new List<byte>();
            byte statusByte = 0x00;
            if (Error)
            {
                statusByte |= 0x01;
            }
            if (signed)
            {
                statusByte |= 0x02;
            }

            // Places the value in bits 2–7 with its sign carried. For -1, the left shifts give
            // -256, the right shift gives -4, and the byte cast gives 0xFC; 31 becomes 0x7C.
            statusByte |= (byte)((floatConversion << 2 << 6) >> 6);
            data.Add(statusByte);
            data.AddRange(elementsRead.ToBigEndianBytes(2));
            data.AddRange(bitWidth.ToBigEndianBytes(1));
            data.AddRange(values);

            if (data.Count < 4)
            {
                data.AddRange(new byte[4 - data.Count]);
            }

            return data;
        }

        public static (bool signed, sbyte floatConversion, ushort elementsRead, byte bitWidth, IReadOnlyList<byte> values) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 4)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for LpiGetParameterArrayByIdV1");
            }
            // A set error bit marks the error layout, which this decoder does not accept.
            if (((bytes.Array[bytes.Offset] & 0x01) != 0) != Error)
            {
                throw new PiccoloProtocolCommandException($"Unexpected error value", null);
            }
            var signed = (bytes.Array[bytes.Offset] & 0x02) != 0;
            // Casting the masked byte to sbyte before the right shift makes the shift arithmetic,
            // so the top bit spreads as a sign: 0xFC gives -1, 0x80 gives -32 and 0x7C gives 31.
            // The mask keeps the signed and error bits out of the value.
            var floatConversion = (sbyte)((sbyte)(bytes.Array[bytes.Offset] & 0xFC) >> 2);
            var elementsRead = bytes.GetUInt16(1, true);
            var bitWidth = bytes.Array[bytes.Offset + 3];
            // Uses the same rounding: 2 elements of 16 bits need (32 + 7) / 8 = 4 bytes. A payload
            // that is too short yields an empty array, which the next check rejects unless no
            // bytes were expected.
            var values = bytes.Count < 4 + ((elementsRead * bitWidth + 7) / 8) ? Array.Empty<byte>() :
                bytes.Skip(4).Take((elementsRead * bitWidth + 7) / 8).ToArray();
            if (values.Length < (elementsRead * bitWidth + 7) / 8)
            {
                throw new ArgumentOutOfRangeException(nameof(values),
                    $"Bytes count is less than expected array length ((elementsRead * bitWidth) + 7) / 8.");
            }
            // Only bytes past the header and the values block are passed on.
            remainingBytes = bytes.Count > 4 + values.Length ? bytes.Skip(4 + values.Length) : PiccoloProtocolExtensions.EmptyByteArray;
            return (signed, floatConversion, elementsRead, bitWidth, values);
        }

        public override string ToString()
        {
            var sb = new StringBuilder("LpiGetParameterArrayByIdV1SuccessResponse(");
            sb.Append($"Error: {Error}");
            sb.Append($", Signed: {Signed}");
            sb.Append($", FloatConversion: {FloatConversion}");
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
