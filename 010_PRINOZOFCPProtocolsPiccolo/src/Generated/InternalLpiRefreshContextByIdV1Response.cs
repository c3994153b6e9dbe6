/*
 * Decodes a one-byte reply in which bit 0 is an error flag and bits 2 to 7 hold an error code,
 * with bit 1 ignored. The constructor runs FromBytes, keeps the consumed slice of the input for
 * GetBytes and ToString, and hands the rest back to the caller so further data can be parsed.
 * ToBytes builds the same byte from the two values.
 */
#pragma warning disable 618
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalLpiRefreshContextByIdV1Response :
        IInternalLpiRefreshContextByIdV1Response
    {
        /// <summary>
        /// View over the caller's array covering only the byte this response consumed; it is not a
        /// copy.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public InternalLpiRefreshContextByIdV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (bool error, Generated.LpiErrorCodes
            errorCode) = FromBytes(
                rawBytes,
                out remainingBytes);

            // When a tail exists, the length is the tail's offset minus the start, i.e. 1.
            // Example: input at offset 10 with count 3 leaves a tail at offset 11, so this keeps
            // one byte. The subtraction relies on the tail sharing rawBytes' array. With no tail,
            // the whole input is kept.
            _rawBytes = remainingBytes.Count > 0 ?
                new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;

            Error = error;
            ErrorCode = errorCode;
        }

        public bool Error { get;  }
        /// <summary>
        /// LPI CLF Error Code
        /// See <see cref="LpiErrorCodes"/>
        /// </summary>
        public Generated.LpiErrorCodes ErrorCode { get;  }

        public static IReadOnlyList<byte> ToBytes(
            bool error,
            Generated.LpiErrorCodes errorCode)
        {
            List<byte> retVal = new List<byte>();

            byte b_0 = 0;
            if (error)
            {
                b_0 |= 1 << 0;
            }
            // The code is shifted into bits 2 to 7, and the byte cast drops anything above bit 7,
            // so codes above 63 lose their high bits. Example: error true, code 5 gives 0x01 |
            // 0x14 = 0x15.
            b_0 |= (byte)((byte)errorCode << 2);
            retVal.Add(b_0);

            if (retVal.Count < 1)
            {
                retVal.AddRange(new byte[1 - retVal.Count]);
            }
            return retVal;
        }

        public static (bool error, Generated.LpiErrorCodes errorCode) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // 1 is the minimum possible number of bytes to parse this response 
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException("bytes", "Data contains less than the minimum number of bytes for LpiRefreshContextByIdV1");
            }
            // Only the first byte of the segment is read; any bytes after it are left for
            // remainingBytes.
            bool error = (bytes.Array[bytes.Offset] & (1 << 0)) != 0;
            // The 0xFC mask keeps bits 2 to 7 and the shift gives 0 to 63; 0x15 gives 0x14 >> 2 =
            // 5. The enum cast does not check that the value is a named member.
            Generated.LpiErrorCodes errorCode = (Generated.LpiErrorCodes)((byte)((byte)(bytes.Array[bytes.Offset] & (0xfc << 0)) >> 2));

            // Exactly one byte is consumed; a longer input returns everything after it.
            remainingBytes = bytes.Count > 1
                ? bytes.Skip(1)
                : PiccoloProtocolExtensions.EmptyByteArray; // Consumed all of the data

            return (
                error,
                errorCode
            );
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder("LpiRefreshContextByIdV1Response(");

            stringBuilder.Append(FormattableString.Invariant($"Error: {Error}"));
            stringBuilder.Append(FormattableString.Invariant($", ErrorCode: {ErrorCode}"));

            // The hex dump shows only the consumed bytes, not any trailing data.
            stringBuilder.Append(FormattableString.Invariant($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}"));
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns the stored view, so later writes to the underlying array show through.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

    } // internal class InternalLpiRefreshContextByIdV1Response
}
