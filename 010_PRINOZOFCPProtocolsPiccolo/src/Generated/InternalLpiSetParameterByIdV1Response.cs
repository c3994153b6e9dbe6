using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.FCP.Protocols.Piccolo.Commands; 

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// This uses the same one-byte layout as the array response: bit 0 is the error flag and bits 2
    /// to 7 the error code.
    /// </summary>
    internal class InternalLpiSetParameterByIdV1Response : IInternalLpiSetParameterByIdV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Create the command response
        /// </summary>
        /// <param name="rawBytes">Raw response from AID as a byte array without Piccolo transport header</param>
        /// <param name="remainingBytes">Unparsed remaining bytes after Piccolo packet payload</param>
        public InternalLpiSetParameterByIdV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var args = FromBytes(rawBytes, out remainingBytes);
            // If bytes follow, the stored slice ends where the remaining bytes begin, so GetBytes
            // returns only this response.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Error = args.error;
            ErrorCode = args.errorCode;
        }

        /// <inheritdoc />
        public bool Error { get; }

        /// <inheritdoc />
        public LpiErrorCodes ErrorCode { get; }

        /// <summary>
        /// Assemle the command argument bytes
        /// </summary>
        /// <returns>Command arguments as byte array</returns>
        public static IReadOnlyList<byte> ToBytes(bool error, LpiErrorCodes errorCode)
        {
            var result = new List<byte>();
            byte flags = 0;
            if (error)
                flags |= 1;

            // Error codes wider than six bits are truncated by the byte cast.
            flags |= (byte)(((int)errorCode) << 2);
            result.Add((byte)flags);
            // A single byte is always present at this point, so no padding is added.
            if (result.Count < 1)
                result.AddRange(new byte[1 - result.Count]); // pad missing bytes

            return result;
        }

        /// <summary>
        /// Parse the command argument bytes
        /// </summary>
        /// <param name="bytes">Command argument bytes to parse</param>
        /// <param name="remainingBytes">Remaining bytes which were not parsed</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the argument is array size mismatch</exception>
        /// <returns>Deserialized command arguments as a tuple</returns>
        public static (bool error, LpiErrorCodes errorCode) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // At least the one flags byte is required.
            if (bytes.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for LpiSetParameterByIdV1");

            var error = (bytes.Array[bytes.Offset] & 0x01) != 0;
            // Bit 1 is ignored when decoding.
            var errorCode = ((LpiErrorCodes)((bytes.Array[bytes.Offset] & 0xFC) >> 2));
            remainingBytes = bytes.Count > 1 ? bytes.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
            return (error, errorCode);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var str = new StringBuilder("LpiSetParameterByIdV1Response(");
            str.Append($"{nameof(Error)}: {Error}");
            str.Append($", {nameof(ErrorCode)}: {ErrorCode}");
            str.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            str.Append(")");
            return str.ToString();
        }

        /// <inheritdoc />
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
