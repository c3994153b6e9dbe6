/*
 * Encodes and decodes the error form of the copy-groups reply, a single byte with bit 0 set and an
 * LpiErrorCodes value in bits 2 to 7. FromBytes checks the flag, extracts the code and returns
 * every byte after the first as remaining. The base response builds this type when it sees bit 0
 * set.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class LpiCopyGroupsByIdV1ErrorResponse : ILpiCopyGroupsByIdV1ErrorResponse
    {
        private readonly ArraySegment<byte> _rawBytes;
        public LpiCopyGroupsByIdV1ErrorResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var errorCode = FromBytes(rawBytes, out remainingBytes);

            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;

            ErrorCode = errorCode;
        }

        #region Implementation of ILpiCopyGroupsByIdV1ErrorResponse

        public static bool Error { get; } = true;
        public LpiErrorCodes ErrorCode { get; }
        public static IReadOnlyList<byte> ToBytes(LpiErrorCodes errorCode)
        {
            var retVal = new List<byte>();

            byte firstByte = 0x00;
            if (Error)
                firstByte |= 0x01;
            // The code is shifted past the flag bits, and the byte cast keeps only the low 8 bits,
            // so only codes 0 to 63 survive. Code 3 encodes as 0x01 | 0x0C = 0x0D.
            firstByte |= (byte)((ushort)errorCode << 2);
            retVal.Add(firstByte);

            // Append extra null bytes to cover the minimum expected byte count.
            if (retVal.Count < 1)
                retVal.AddRange(new byte[1 - retVal.Count]);

            return retVal;
        }
        /// <summary>
        /// Throws on an empty segment, and also throws when bit 0 is clear, since such a byte
        /// belongs to the success form.
        /// </summary>
        public static LpiErrorCodes FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes),
                    "Data contains less than the minimum number of bytes for LpiCopyGroupsByIdV1");
            }

            if (((bytes.Array[bytes.Offset] & 0x01) != 0) != Error)
                throw new PiccoloProtocolCommandException("Unexpected error value");

            // The mask drops bits 0 and 1 before the shift, so bit 1 never affects the code. 0x0D
            // becomes 0x0C, then 3.
            var errorCode = (byte)(bytes.Array[bytes.Offset] & 0xFC) >> 2;

            // Only the first byte belongs to this reply; everything after it is passed on.
            remainingBytes = bytes.Count > 1
                ? bytes.Skip(1)
                : PiccoloProtocolExtensions.EmptyByteArray;

            return (LpiErrorCodes)errorCode;
        }

        #endregion

        #region Base Overrides

        public override string ToString()
        {
            var outputStringBuilder = new System.Text.StringBuilder("LpiCopyGroupsByIdV1ErrorResponse(");
            outputStringBuilder.Append($"Error: {Error}");
            outputStringBuilder.Append($", ErrorCode: {ErrorCode}");
            outputStringBuilder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            outputStringBuilder.Append(")");
            return outputStringBuilder.ToString();
        }

        #endregion

        #region Implementation of IPiccoloCommandResponse

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        #endregion
    }
}
