/*
 * Encodes and decodes the success form of the copy-groups reply, which is one byte with bit 0
 * clear and carries no further fields. FromBytes only validates that flag and hands back the bytes
 * after the first, and the constructor uses that tail to trim its stored copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class LpiCopyGroupsByIdV1SuccessResponse : ILpiCopyGroupsByIdV1SuccessResponse
    {
        private readonly ArraySegment<byte> _rawBytes;
        /// <summary>
        /// The return value of FromBytes is not needed; the call validates the flag and supplies
        /// remainingBytes for the trim.
        /// </summary>
        public LpiCopyGroupsByIdV1SuccessResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            FromBytes(rawBytes, out remainingBytes);

            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
        }

        #region Implementation of ILpiCopyGroupsByIdV1SuccessResponse

        /// <summary>
        /// Never assigned, so it holds the default false; ToBytes therefore writes 0x00, and
        /// FromBytes expects bit 0 clear.
        /// </summary>
        public static bool Error { get; }
        public static IReadOnlyList<byte> ToBytes()
        {
            var retVal = new List<byte>();

            byte firstByte = 0x00;
            if (Error)
                firstByte |= 0x01;
            retVal.Add(firstByte);

            // Append extra null bytes to cover the minimum expected byte count.
            if (retVal.Count < 1)
                retVal.AddRange(new byte[1 - retVal.Count]);

            return retVal;
        }
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes),
                    "Data contains less than the minimum number of bytes for LpiCopyGroupsByIdV1");
            }

            // Only bit 0 is examined, so a byte such as 0x02 is still accepted as success.
            if (((bytes.Array[bytes.Offset] & 0x01) != 0) != Error)
                throw new PiccoloProtocolCommandException("Unexpected error value");

            // Bytes after the first are returned for the caller to parse further.
            remainingBytes = bytes.Count > 1
                ? bytes.Skip(1)
                : PiccoloProtocolExtensions.EmptyByteArray;
        }

        #endregion

        #region Base Overrides

        public override string ToString()
        {
            var outputStringBuilder = new System.Text.StringBuilder("LpiCopyGroupsByIdV1SuccessResponse(");
            outputStringBuilder.Append($"Error: {Error}");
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
