/*
 * Represents the error reply to the parameter-by-id read, packed into a single byte. Bit 0 is an
 * error flag that must be set, and bits 2 to 7 carry an LpiErrorCodes value. FromBytes validates
 * the flag and extracts the code. The constructor keeps the one consumed byte for GetBytes and
 * ToString and returns any further bytes as the remainder. ToBytes packs a code back into the same
 * byte.
 */
using PRINOZO.Common.Extensions.System;
#pragma warning disable 1591
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    using System;
    using System.Collections.Generic;
    using System.Text;

    // Response 		Respone length: 1 		
    internal class InternalLpiGetParameterByIdV1ErrorResponse : IInternalLpiGetParameterByIdV1ErrorResponse
    {
        public LpiErrorCodes ErrorCode { get; }

        /// <summary>
        /// The flag value this reply type expects in bit 0. The success reply expects false, so the
        /// two are told apart by that bit.
        /// </summary>
        public static bool Error { get; } = true;

        #region rawBytes
        private readonly ArraySegment<byte> _rawBytes;
        #endregion

        public InternalLpiGetParameterByIdV1ErrorResponse(
            ArraySegment<byte> rawBytes,
            out ArraySegment<byte> remainingBytes)
        {
            var ErrorCode = FromBytes(rawBytes, out remainingBytes);

            {
                // When more bytes follow, only the single consumed byte is kept; otherwise the
                // input is exactly one byte and is kept whole.
                _rawBytes = remainingBytes.Count > 0 ?
                new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, (remainingBytes.Offset - rawBytes.Offset)) : rawBytes;

            }

            this.ErrorCode = ErrorCode;


        }

        // packed bit
        public static IReadOnlyList<byte> ToBytes(
            LpiErrorCodes errorCode)
        {
            var retVal = new List<byte>();
            byte cmdByte = default(byte);
            if (Error)
            {
                cmdByte |= 0b_0000_0001; //1
            }
            // Only the low six bits of the code survive the shift into a byte. Example: code 5
            // combined with the flag gives 0b0001_0101, that is 0x15, with bit 1 left at zero.
            cmdByte |= (byte)((byte)errorCode << 2); //1
            retVal.Add(cmdByte);

            if (retVal.Count < 1)
            {
                retVal.AddRange(new byte[1 - retVal.Count]);
            }

            return retVal;
        }

        // packed bit
        public static LpiErrorCodes FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for LpiGetParameterByIdV1");
            }

            // A clear bit 0 means this is not an error reply, so the input is rejected rather than
            // misread.
            var errorVal = (bytes.Array[bytes.Offset] & 0b_0000_0001)!=0;
            if (errorVal != Error)
            {
                throw new PiccoloProtocolCommandException("Unexpected error value");
            }
            // Bits 0 and 1 are masked off before the shift. Example: 0x15 masks to 0x14 and shifts
            // down to code 5.
            LpiErrorCodes errorCode = (LpiErrorCodes)((bytes.Array[bytes.Offset] & 0b_1111_1100) >> 2);

            remainingBytes = bytes.Count > 1 ? bytes.Skip( 1) : PiccoloProtocolExtensions.EmptyByteArray;

            return (errorCode);

        }

        public override string ToString()
        {
            var retVal = new StringBuilder("LpiGetParameterByIdV1ErrorResponse");

            retVal.Append("(");

            retVal.Append($"Error: {Error}");

            retVal.Append($", ErrorCode: {this.ErrorCode}");

            retVal.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");

            retVal.Append(")");
            return retVal.ToString();
        }

        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
