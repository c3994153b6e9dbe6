/*
 * Holds the decoded reply to UiExecIndicatorV2, which is a one-byte UiErrorCodes return code
 * followed by a one-byte request id. The constructor parses through FromBytes and keeps only the
 * bytes it consumed, so GetBytes and ToString show this reply alone and not any data that followed
 * it. ToBytes builds the same two-byte form from values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Command response implementation for command UiExecIndicatorV2
    /// </summary>
    internal class UiExecIndicatorV2Response : IUiExecIndicatorV2Response
    {
        private readonly ArraySegment<byte> _rawBytes;
    
        public UiExecIndicatorV2Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (returnCode, requestId) = FromBytes(rawBytes, out remainingBytes);
            // When bytes follow the reply, the raw view is cut to end where the remainder starts.
            // For example, a 5-byte segment at offset 10 leaves a remainder at offset 12, so the
            // view keeps 2 bytes. This assumes the remainder lies in the same array, after the
            // reply.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array!, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            ReturnCode = returnCode;
            RequestId = requestId;
            RequestId.ThrowIfOutOfBounds(nameof(RequestId), 0, 255);
        }

        /// <inheritdoc/>
        public UiErrorCodes ReturnCode { get; }
        /// <inheritdoc/>
        public byte RequestId { get; }
    
        /// <summary>
        /// Writes the return code and request id as one byte each, in that order.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(UiErrorCodes returnCode, byte requestId)
        {
            var bytes = new List<byte>();
            bytes.AddRange(((int) returnCode).ToBigEndianBytes(1));
            bytes.AddRange(requestId.ToBigEndianBytes(1));
            // Pads the list with zero bytes up to the two-byte minimum that FromBytes demands.
            if (bytes.Count < 2)
            {
                bytes.AddRange(new byte[2 - bytes.Count]);
            }
            return bytes;
        }

        public static (UiErrorCodes, byte) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Fewer than two bytes cannot hold both fields, so the method throws instead of
            // guessing values.
            if (bytes.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for UiExecIndicatorV2");
            }
            var returnCode = (UiErrorCodes) bytes.Array![bytes.Offset];
            var requestId = bytes.Array![bytes.Offset+1];
            // Any bytes past the first two go back to the caller; otherwise an empty remainder is
            // returned.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;

            return (returnCode, requestId);
        }

        public override string ToString()
        {
            var sb = new StringBuilder($"{nameof(UiExecIndicatorV2Response)}(");
            sb.Append($"{nameof(ReturnCode)}: {ReturnCode}");
            sb.Append($", {nameof(RequestId)}: {RequestId}");
            // Prints the consumed bytes as hex with their count, which helps to match a log line
            // to the wire data.
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }
        
        /// <inheritdoc/>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
