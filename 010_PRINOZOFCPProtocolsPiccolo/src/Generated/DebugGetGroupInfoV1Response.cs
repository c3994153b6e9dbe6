using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <remarks>
    /// Command Symbol: PCLO_LPI_DEBUG_GET_GROUP_INFO_V1_RESPONSE
    /// </remarks>
    internal class DebugGetGroupInfoV1Response : IDebugGetGroupInfoV1Response
    {
        /// <summary>
        /// Holds only the bytes this response consumed, so GetBytes and ToString show one message
        /// even when the input segment carried more after it.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Constructor for <see cref="IDebugGetGroupInfoV1Response"/>
        /// </summary>
        /// <param name="rawBytes">The response from a query</param>
        /// <param name="remainingBytes">The remaining bytes after decoding</param>
        public DebugGetGroupInfoV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // Decoding runs first because FromBytes throws on an error flag, a nonzero error code
            // or a short buffer, so no property is set from a rejected reply.
            var decodedRawBytes = FromBytes(rawBytes, out remainingBytes);
            // The slice ends where remainingBytes begins. With a length byte of 20 and 25 input
            // bytes, it keeps 21 bytes and leaves 4 bytes for the next decoder.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, (remainingBytes.Offset - rawBytes.Offset)) : rawBytes;

            Length = decodedRawBytes.length;
            Error = decodedRawBytes.error;
            ErrorCode = decodedRawBytes.errorCode;
            ContextIndex = decodedRawBytes.contextIndex;
            GroupIndex = decodedRawBytes.groupIndex;
            Flags = decodedRawBytes.flags;

            // Verify values with their limits
            ContextIndex.ThrowIfOutOfBounds(nameof(ContextIndex), (ushort)0, (ushort)65535);
            // A ushort already spans 0 to 65535, so these checks cannot fail as written. They keep
            // the bounds next to the fields if the limits are narrowed.
            GroupIndex.ThrowIfOutOfBounds(nameof(GroupIndex), (ushort)0, (ushort)65535);
            Flags.ThrowIfOutOfBounds(nameof(Flags), (byte)0, (byte)255);
        }

        /// <summary>
        /// Declaration: byte<br />
        /// Size: 1 byte
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// Declaration: bool error<br />
        /// Size: 1/8 byte
        /// </summary>
        public bool Error { get; }

        /// <summary>
        /// Declaration: <see cref="LpiErrorCodes"/> errorCode<br />
        /// Size: 6/8 byte
        /// </summary>
        public LpiErrorCodes ErrorCode { get; }

        /// <summary>
        /// Declaration: ushort contextIndex<br />
        /// Size: 2 bytes
        /// </summary>
        public ushort ContextIndex { get; }

        /// <summary>
        /// Declaration: ushort groupIndex<br />
        /// Size: 2 bytes
        /// </summary>
        public ushort GroupIndex { get; }

        /// <summary>
        /// Declaration: byte flags<br />
        /// Size: 1 byte
        /// </summary>
        public byte Flags { get; }

        /// <summary>
        /// Converts the POCO to a byte array suitable for passing to a wrapper interface
        /// </summary>
        /// <param name="error">Whether the AID ran into an error executing the command</param>
        /// <param name="errorCode">The reason the AID ran into an error executing the command</param>
        /// <param name="contextIndex">The ContextIndex of the group</param>
        /// <param name="groupIndex">The GroupIndex of the group</param>
        /// <param name="flags">Various Piccolo group flags</param>
        public static IReadOnlyList<byte> ToBytes(bool error, LpiErrorCodes errorCode, ushort contextIndex, ushort groupIndex, byte flags)
        {
            var bytes = new List<byte>();
            // The length byte counts the payload after itself: 1 error byte, 2 + 2 index bytes, 14
            // reserved bytes and 1 flags byte make 20.
            byte length = /* PayloadLength */ 20;
            bytes.Add(length);

            var byte0 = (byte)0;
            if (error)
            {
                // Bit 0 carries the error flag and bits 2 to 7 carry the error code. Bit 1 stays
                // clear.
                byte0 |= /* ErrorMask */ 0x01;
            }
            // The cast to byte drops any error code bits shifted past bit 7, so only codes 0 to 63
            // round-trip.
            byte0 |= (byte)((byte)errorCode << /* ErrorCodeShiftLeft */ 2);
            bytes.Add(byte0);
            bytes.AddRange(contextIndex.ToBigEndianBytes(2));
            bytes.AddRange(groupIndex.ToBigEndianBytes(2));
            // These 14 zero bytes pad the frame so that flags lands at offset 20, the offset that
            // FromBytes reads.
            bytes.AddRange(new byte[14]);
            bytes.AddRange(flags.ToBigEndianBytes(/* FlagsDefinitionLengthBytes */ 1));
            if (bytes.Count < 1) bytes.AddRange(new byte[1 - bytes.Count]);
            return bytes;
        }

        /// <summary>
        /// Converts a byte array to a POCO
        /// </summary>
        /// <param name="bytes">The raw bytes from a stream of data</param>
        /// <param name="remainingBytes">The remaining bytes after decoding</param>
        public static (byte length, bool error, LpiErrorCodes errorCode, ushort contextIndex, ushort groupIndex, byte flags) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            /* PayloadLength */
            if (bytes.Count < 1) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DebugGetGroupInfoV1");
            // The first byte gives the payload length, so the input needs at least length + 1
            // bytes. A zero length still passes this check.
            var length = bytes.Array[bytes.Offset];
            if (bytes.Count < length + 1) throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DebugGetGroupInfoV1");

            // An error reply is rejected outright rather than returned, so callers never see Error
            // set to true.
            var error = bytes.Count >= 2 && ((bytes.Array[bytes.Offset + 1] & 0x01) != 0);
            if (error) throw new ArgumentOutOfRangeException(nameof(error), $"Unexpected value {error}");

            var errorCode = (LpiErrorCodes)(bytes.Count < 2 ? 0 : ((byte)(bytes.Array[bytes.Offset + 1] & 252) >> 2));
            if ((int)errorCode != 0) throw new ArgumentOutOfRangeException(nameof(errorCode), $"Unexpected enum value {errorCode}");

            // Fields past the end of a short buffer decode as 0 instead of throwing. This covers a
            // device that sends a smaller length byte.
            var contextIndex = (ushort)(bytes.Count < 4 ? 0 : bytes.GetUInt16(2, true));
            var groupIndex = (ushort)(bytes.Count < 6 ? 0 : bytes.GetUInt16(4, true));
            var flags = (byte)(bytes.Count < 21 ? 0 : bytes.Array[bytes.Offset + 20]);
            // Remaining bytes start after length + 1. When nothing is left, the shared empty
            // segment is returned.
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            /* PayloadLength */

            return (length, error, errorCode, contextIndex, groupIndex, flags);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var builder = new StringBuilder(nameof(DebugGetGroupInfoV1Response));
            builder.Append("(");
            builder.Append($"Length: {Length}");
            builder.Append($", Error: {Error}");
            builder.Append($", ErrorCode: {ErrorCode}");
            builder.Append($", ContextIndex: {ContextIndex}");
            builder.Append($", GroupIndex: {GroupIndex}");
            builder.Append($", Flags: {Flags}");
            builder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            builder.Append(")");
            return builder.ToString();
        }

        /// <inheritdoc />
        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the consumed slice, not a fresh copy.
            return _rawBytes;
        }
    }
}
