/*
 * Decodes and encodes the length-prefixed battery status block: a length byte, a level byte, and a
 * flags byte whose bit 0 is the valid flag. The constructor parses through FromBytes, keeps the
 * bytes it consumed for GetBytes and ToString, and rejects levels outside 0 to 100. ToBytes writes
 * the same layout, so ToBytes(80, true) gives 02 50 01, and parsing that back yields level 80 and
 * valid true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class SysGetWiCrosTxBatteryStatusV1Response : ISysGetWiCrosTxBatteryStatusV1Response
    {
        /// <summary>
        /// Holds only the bytes this response consumed, not any trailing data from the reply.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public SysGetWiCrosTxBatteryStatusV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (_, level, valid) = FromBytes(rawBytes, out remainingBytes);

            // When data follows the block, the kept slice runs from the start of rawBytes up to
            // where remainingBytes begins. For example, 02 50 01 FF keeps 02 50 01 and leaves FF
            // as remaining.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;

            Level = level;
            Valid = valid;
            // The check runs after assignment, so a level outside 0 to 100 throws from the
            // constructor and no response object reaches the caller.
            Level.ThrowIfOutOfBounds(nameof(Level), (byte)0, (byte)100);
        }

        public byte Length { get; }
        public byte Level { get; }
        public bool Valid { get; }

        public static IReadOnlyList<byte> ToBytes(byte level, bool valid)
        {
            var bytes = new List<byte>();
            const byte requestLen = 2;
            bytes.Add(requestLen);
            bytes.AddRange(level.ToBigEndianBytes(1));
            byte validFlags = 0;
            if (valid) validFlags |= 1;
            bytes.Add(validFlags);
            if (bytes.Count < 1) bytes.AddRange(new byte[1 - bytes.Count]);
            return bytes;
        }

        /// <summary>
        /// The first byte gives how many bytes follow, and the segment must hold at least that many
        /// plus one or it throws. Level and valid are read from fixed offsets 1 and 2 when present,
        /// defaulting to 0 and false. remainingBytes starts after length + 1 bytes, or is the empty
        /// array when nothing is left.
        /// </summary>
        public static (byte length, byte level, bool valid) FromBytes(ArraySegment<byte> bytes,
            out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(bytes),
                    "Data contains less than the minimum number of bytes for SysGetWiCrosTxBatteryStatusV1");
            var length = bytes.Array[bytes.Offset];
            if (bytes.Count < length + 1)
                throw new ArgumentOutOfRangeException(nameof(bytes),
                    "The aid returned insufficient data for SysGetWiCrosTxBatteryStatusV1");
            var level = bytes.Count >= 2 ? bytes.Array[bytes.Offset + 1] : default;
            var valid = bytes.Count >= 3 && (bytes.Array[bytes.Offset + 2] & 0x01) != 0;

            remainingBytes = bytes.Count > (length + 1) ? bytes.Skip(length + 1) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, level, valid);
        }

        public override string ToString()
        {
            var sb = new StringBuilder($"{nameof(SysGetWiCrosTxBatteryStatusV1Response)}(");
            sb.Append($"{nameof(Length)}: {Length}");
            sb.Append($", {nameof(Level)}: {Level}");
            sb.Append($", {nameof(Valid)}: {Valid}");
            // Shows the consumed bytes as hex next to the decoded fields.
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString()}");
            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
