/*
 * Represents an LpiGetParameterArrayByIdV1 reply whose status byte has the error bit set; it
 * carries an error code but no values. The 4-byte layout is the status byte, with bit 0 fixed to 1
 * and the error code in bits 2–7, then a big-endian element count and a bit-width byte. The
 * constructor decodes through FromBytes, which rejects a status byte whose error bit is clear.
 * Because no values block follows the header, the stored slice for GetBytes and ToString is the
 * first 4 bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalLpiGetParameterArrayByIdV1ErrorResponse : IInternalLpiGetParameterArrayByIdV1ErrorResponse
    {
        private readonly ArraySegment<byte> _rawBytes;

        public InternalLpiGetParameterArrayByIdV1ErrorResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (errorCode, elementsRead, bitWidth) = FromBytes(rawBytes, out remainingBytes);
            _rawBytes = remainingBytes.Count > 0 ?
                new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) :
                rawBytes;

            ErrorCode = errorCode;
            ElementsRead = elementsRead;
            BitWidth = bitWidth;

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(ElementsRead, nameof(ElementsRead), ushort.MinValue, ushort.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BitWidth, nameof(BitWidth), byte.MinValue, byte.MaxValue);
        }

        /// <summary>
        /// Constant true, so ToBytes always sets bit 0 and FromBytes demands that it is set.
        /// </summary>
        public static bool Error => true;

        public LpiErrorCodes ErrorCode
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

        public static IReadOnlyList<byte> ToBytes(
            LpiErrorCodes errorCode,
            ushort elementsRead,
            byte bitWidth)
        {
            var data = new List<byte>();
            byte statusByte = 0x00;
            if (Error)
            {
                statusByte |= 0x01;
            }

            // Shifts the code into bits 2–7 beside the error bit. For example, code 5 gives 0x14,
            // and with bit 0 the status byte becomes 0x15.
            statusByte |= (byte)((int)errorCode << 2);
            data.Add(statusByte);
            data.AddRange(elementsRead.ToBigEndianBytes(2));
            data.AddRange(bitWidth.ToBigEndianBytes(1));

            if (data.Count < 4)
            {
                data.AddRange(new byte[4 - data.Count]);
            }

            return data;
        }

        public static (LpiErrorCodes errorCode, ushort elementsRead, byte bitWidth) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 4)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for LpiGetParameterArrayByIdV1");
            }
            if (((bytes.Array[bytes.Offset] & 0x01) != 0) != Error)
            {
                throw new PiccoloProtocolCommandException($"Unexpected error value", null);
            }
            // Masking off the two low bits and shifting right reads bits 2–7 as an unsigned code
            // from 0 to 63; status byte 0x15 yields code 5.
            var errorCode = (int)((bytes.Array[bytes.Offset] & 0xFC) >> 2);
            var elementsRead = bytes.GetUInt16(1, true);
            var bitWidth = bytes.Array[bytes.Offset + 3];
            // An error reply has no values block, so everything after the fourth byte is the
            // remainder.
            remainingBytes = bytes.Count > 4 ? bytes.Skip(4) : PiccoloProtocolExtensions.EmptyByteArray;
            return ((LpiErrorCodes)errorCode, elementsRead, bitWidth);
        }

        public override string ToString()
        {
            var sb = new StringBuilder("LpiGetParameterArrayByIdV1ErrorResponse(");
            sb.Append($"Error: {Error}");
            sb.Append($", ErrorCode: {ErrorCode}");
            sb.Append($", ElementsRead: {ElementsRead}");
            sb.Append($", BitWidth: {BitWidth}");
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
