/*
 * Parses the reply to the I2C read and can also serialize a reply in the same format. The format
 * is a length byte counting the bytes after it, then a return-code byte, then the data. The
 * constructor runs FromBytes and keeps the slice of the input it consumed for GetBytes and
 * ToString. It hands the rest back through remainingBytes so a caller can continue decoding.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysReadI2cV1Response
    /// </summary>
    public interface ISysReadI2cV1Response
    {
        /// <summary>
        /// The low five bits of the reply's first byte: the number of bytes after it, return code
        /// included.
        /// </summary>
        byte Length { get; }

        /// <summary>
        /// SysReadI2cV1 return codes
        /// </summary>
        SysI2cReturnCodes ReturnCode { get; }

        /// <summary>
        /// Data
        /// </summary>
        IReadOnlyList<byte> Data { get; }

        /// <summary>
        /// Converts the response to a byte stream.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }

    internal class SysReadI2cV1Response : ISysReadI2cV1Response
    {
        /// <summary>
        /// Holds only this reply's bytes, without any trailing bytes that belong to whatever
        /// follows.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public SysReadI2cV1Response(
            ArraySegment<byte> rawBytes,
            out ArraySegment<byte> remainingBytes)
        {
            var (length, returnCode, data) = FromBytes(rawBytes, out remainingBytes);

            // This relies on remainingBytes being a slice of the same array, so its offset minus
            // the input offset is the number of bytes consumed. For example, 03 00 AA BB 7F leaves
            // 7F, and four bytes are kept. With nothing left over, the whole input is kept.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;

            Length = length;
            ReturnCode = returnCode;
            Data = data;
        }

        public byte Length { get; }
        public SysI2cReturnCodes ReturnCode { get; }
        public IReadOnlyList<byte> Data { get; }

        public static IReadOnlyList<byte> ToBytes(SysI2cReturnCodes returnCode, IReadOnlyList<byte> data)
        {
            var bytes = new List<byte>();

            // The length covers the return code plus the data, so code rr with data d0 d1 encodes
            // as 03 rr d0 d1.
            var octet1 = (byte) (1 + data.Count);
            bytes.Add(octet1);
            bytes.AddRange(((int) returnCode).ToBigEndianBytes(1));
            bytes.AddRange(data);

            if (bytes.Count < 1)
                bytes.AddRange(new byte[1 - bytes.Count]);

            return bytes;
        }

        public static (byte length, SysI2cReturnCodes returnCode, IReadOnlyList<byte> data) FromBytes(
            ArraySegment<byte> bytes,
            out ArraySegment<byte> remainingBytes)
        {
            // Without the first byte there is no way to know how many bytes follow.
            if (bytes.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for SysReadI2cV1");

            var octet1 = (byte) (bytes.Array[bytes.Offset] & 0b_0001_1111);
            // Every declared byte must be present, or the reply is rejected rather than read
            // short.
            if (bytes.Count < octet1 + 1)
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for SysReadI2cV1");

            // A one-byte reply has no return-code byte, so the code decodes as 0.
            var octet2 = (SysI2cReturnCodes) (bytes.Count >= 2 ? bytes.Array[bytes.Offset + 1] : 0);

            // The data is the declared length minus the return-code byte, starting at offset 2; a
            // length of 3 yields two data bytes.
            var valueBytes = bytes.Count < 1 + octet1
                ? new byte[] { }
                : bytes.Skip(2).Take(octet1 - 1).ToArray();

            // The next item starts after the length byte and the bytes that byte declares.
            remainingBytes = bytes.Count > Math.Max(1, octet1 + 1)
                ? bytes.Skip(Math.Max(1, octet1 + 1))
                : PiccoloProtocolExtensions.EmptyByteArray;

            return (
                length: octet1,
                returnCode: octet2,
                data: valueBytes);
        }

        #region ToString

        public override string ToString()
        {
            var sb = new StringBuilder("SysReadI2cV1Response(");

            sb.Append($"Length: {Length}");
            sb.Append($", ReturnCode: {ReturnCode}");
            sb.Append($", Data: [{Data.Count}] {Data.ToHexString(" ")}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");

            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the slice that was received, not bytes rebuilt by ToBytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        #endregion
    }
}
