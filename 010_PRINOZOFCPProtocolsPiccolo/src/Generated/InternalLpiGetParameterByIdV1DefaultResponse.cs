/*
 * Holds the default reply to the parameter-by-id read: one return-code byte followed by a
 * four-byte value, five bytes in all. The constructor parses through FromBytes and keeps the slice
 * of input it consumed for GetBytes and ToString. Any trailing bytes go back to the caller through
 * remainingBytes. ToBytes produces the same five-byte layout for a given return code and value.
 */
using PRINOZO.Common.Extensions.System;
#pragma warning disable 1591
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    using System;
    using System.Collections.Generic;
    using System.Text;

    // Response 		Respone length: 5 		
    internal class InternalLpiGetParameterByIdV1DefaultResponse : IInternalLpiGetParameterByIdV1DefaultResponse
    {
        public byte ReturnCode { get; }

        public uint Value { get; }

        #region rawBytes
        private readonly ArraySegment<byte> _rawBytes;
        #endregion

        public InternalLpiGetParameterByIdV1DefaultResponse(
            ArraySegment<byte> rawBytes,
            out ArraySegment<byte> remainingBytes)
        {
            var (ReturnCode, Value) = FromBytes(rawBytes, out remainingBytes);

            {
                // Keeps only the bytes this response consumed, a slice from the input's start to
                // where the remainder begins. Example: 8 bytes at offset 10 leave a remainder at
                // offset 15, so 5 bytes are kept. With no remainder the input was exactly 5 bytes
                // and is kept whole.
                _rawBytes = remainingBytes.Count > 0 ?
                new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, (remainingBytes.Offset - rawBytes.Offset)) : rawBytes;

            }

            this.ReturnCode = ReturnCode;
            this.Value = Value;

            {
                this.ReturnCode.ThrowIfOutOfBounds(nameof(this.ReturnCode), byte.MinValue, byte.MaxValue);

                this.Value.ThrowIfOutOfBounds(nameof(this.Value), uint.MinValue, uint.MaxValue);

            }

        }

        // packed byte
        public static IReadOnlyList<byte> ToBytes(
            byte returnCode,
            uint value)
        {
            var retVal = new List<byte>();
            retVal.AddRange(returnCode.ToBigEndianBytes( 1));
            retVal.AddRange(value.ToBigEndianBytes( 4));

            if (retVal.Count < 5)
            {
                retVal.AddRange(new byte[5 - retVal.Count]);
            }

            return retVal;
        }

        // packed byte
        public static (byte ReturnCode, uint Value) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Fewer than five bytes cannot hold the return code and value, so such input is
            // rejected with ArgumentOutOfRangeException before any read.
            if (bytes.Count < 5)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for LpiGetParameterByIdV1");
            }

            // The return code is byte 0 taken as is; the value follows at offsets 1 to 4.
            var returnCode = bytes.Array[bytes.Offset];

            var value = bytes.GetUInt32( 1, true);

            remainingBytes = bytes.Count > 5 ? bytes.Skip( 5) : PiccoloProtocolExtensions.EmptyByteArray;

            return (returnCode, value);

        }

        public override string ToString()
        {
            var retVal = new StringBuilder("LpiGetParameterByIdV1DefaultResponse");

            retVal.Append("(");

            retVal.Append($"ReturnCode: {this.ReturnCode}");

            retVal.Append($", Value: {this.Value}");

            // The hex dump shows only the consumed slice, not any bytes that followed it.
            retVal.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");

            retVal.Append(")");
            return retVal.ToString();
        }

        /// <summary>
        /// Returns the stored segment, which still refers to the received array rather than to a
        /// separate copy.
        /// </summary>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
