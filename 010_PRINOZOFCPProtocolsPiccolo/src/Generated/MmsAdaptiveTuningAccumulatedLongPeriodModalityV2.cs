/*
 * Decodes and encodes one message that starts with command byte 0xf0. The layout is a two-byte
 * length, two flag bytes, a four-byte sequence number, a four-byte timestamp, a two-byte
 * valid-frame count and trailing frame bytes. The constructor runs the static FromBytes on the
 * incoming segment and copies its nested tuple into read-only properties. It keeps the consumed
 * span as _rawBytes for GetBytes and ToString, and hands the unconsumed tail back through
 * remainingBytes so the caller can parse the next message from it. ToBytes writes the same layout
 * from field values and works out the length field itself.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Instances are immutable: every property is set once, in the constructor, from the parsed
    /// tuple.
    /// </summary>
    internal class MmsAdaptiveTuningAccumulatedLongPeriodModalityV2
        : IMmsAdaptiveTuningAccumulatedLongPeriodModalityV2
    {
        public MmsAdaptiveTuningAccumulatedLongPeriodModalityV2(System.ArraySegment<byte> rawBytes, out System.ArraySegment<byte> remainingBytes)
        {
            // Parsing runs before any property is set, so a short input or a wrong command byte
            // throws from FromBytes and no object is produced.
            var _temp = FromBytes(rawBytes, out remainingBytes); 
            // When bytes follow this message, _rawBytes covers only this message: with the input
            // at offset 100 and the tail at offset 117, it spans the 17 bytes from 100 to 116.
            // When nothing follows, it is the whole input, even if that is shorter than the length
            // field says.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Length = _temp.Item1;
            LastAvailableRecord = _temp.Item2; 
            RecordToFollow = _temp.Item3; 
            Interrupted = _temp.Item4; 
            RequestId = _temp.Item5; 
            FirstFrameAfterPowerup = _temp.Item6; 
            DataVolatile = _temp.Item7; 
            // Fields five to nine come from the nested tuple, so they are read as Item8.Item1
            // onward.
            BootCount = _temp.Item8.Item1; 
            SequenceNumber = _temp.Item8.Item2; 
            Timestamp = _temp.Item8.Item3; 
            NumberOfValidFrames = _temp.Item8.Item4; 
            FrameBytes = _temp.Item8.Item5; 
            // RequestId and BootCount come from five-bit fields, so any input byte gives a value
            // within 0–31. The other checks span the full width of their types.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, nameof(RequestId), 0x00, 0x1F); 
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), 0x00, 0x1F); 
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, nameof(SequenceNumber), 0x00, 0xFFFFFFFF); 
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, nameof(Timestamp), 0x00, 0xFFFFFFFF); 
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, nameof(NumberOfValidFrames), (ushort)0x00, (ushort)0xFFFF); 
        }

        /// <summary>
        /// This is the header's count of bytes after the three-byte prefix, as read from the input,
        /// not the size of the segment that was parsed.
        /// </summary>
        public ushort Length { get; }
        public bool LastAvailableRecord { get; }
        public bool RecordToFollow { get; }
        public bool Interrupted { get; }
        public byte RequestId { get; }
        public bool FirstFrameAfterPowerup { get; }
        public bool DataVolatile { get; }
        public byte BootCount { get; }
        public uint SequenceNumber { get; }
        public uint Timestamp { get; }
        public ushort NumberOfValidFrames { get; }
        /// <summary>
        /// It shares the caller's array, so later writes to that array show through here.
        /// </summary>
        public IReadOnlyList<byte> FrameBytes { get; }
        /// <summary>
        /// Builds a new list in the layout FromBytes reads. The length field is 12 (two flag bytes,
        /// sequence, timestamp and frame count) plus the frame byte count, so 4 frame bytes give
        /// length 16 and a 19-byte result.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)
        {
            var list = new List<byte> { };
            list.AddRange(0xf0.ToBigEndianBytes(1)); 
            var length = (ushort)(12 + frameBytes.Count);
            list.AddRange(length.ToBigEndianBytes(2));
            var _temp = (byte) 0x00;
            if (lastAvailableRecord) _temp |= 0x01; 
            if (recordToFollow) _temp |= 0x02; 
            if (interrupted) _temp |= 0x04; 
            // requestId fills bits 3–7. Only its low five bits survive the cast back to byte.
            _temp |= (byte)(requestId << 3);
            list.Add(_temp);
            _temp = (byte) 0x00;
            if (firstFrameAfterPowerup) _temp |= 0x01; 
            if (dataVolatile) _temp |= 0x02; 
            // bootCount starts at bit 2. Values 0–31 fill bits 2–6, the bits FromBytes masks with
            // 0x7C.
            _temp |= (byte)(bootCount << 2);
            list.Add(_temp);
            // Multi-byte fields are written big-endian at offsets 5, 9 and 13, the offsets
            // FromBytes reads them from.
            list.AddRange(sequenceNumber.ToBigEndianBytes(4)); 
            list.AddRange(timestamp.ToBigEndianBytes(4)); 
            list.AddRange(numberOfValidFrames.ToBigEndianBytes(2)); 
            list.AddRange(frameBytes); 
            if (list.Count < 3) list.AddRange(new byte[3 - list.Count]);
            return list;
        }

        /// <summary>
        /// Only the three-byte prefix is required. Each later field falls back to false or zero
        /// when the segment ends before its byte, so a 4-byte input gives flags from byte 3 and
        /// zeros for everything after.
        /// </summary>
        public static (ushort, bool, bool, bool, byte, bool, bool, (byte, uint, uint, ushort, IReadOnlyList<byte>)) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 3) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsAdaptiveTuningAccumulatedLongPeriodModalityV2");
            // The command byte is checked before any other field is read, so a different message
            // type fails here instead of being decoded as this one.
            if (bytes.Array[bytes.Offset + 0] != 0xf0) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            var length = bytes.GetUInt16(1); 
            var lastAvailableRecord = bytes.Count < 4 ? false : (bytes.Array[bytes.Offset + 3] & 0x01) != 0; 
            var recordToFollow = bytes.Count < 4 ? false : (bytes.Array[bytes.Offset + 3] & 0x02) != 0; 
            var interrupted = bytes.Count < 4 ? false : (bytes.Array[bytes.Offset + 3] & 0x04) != 0; 
            // Example: byte 3 = 0x2B gives LastAvailableRecord and RecordToFollow true,
            // Interrupted false, and RequestId (0x2B & 0xF8) >> 3 = 5.
            var requestId = bytes.Count < 4 ? (byte)0 : (byte)((byte)(bytes.Array[bytes.Offset + 3] & 0xF8) >> 3); 
            var firstFrameAfterPowerup = bytes.Count < 5 ? false : (bytes.Array[bytes.Offset + 4] & 0x01) != 0; 
            var dataVolatile = bytes.Count < 5 ? false : (bytes.Array[bytes.Offset + 4] & 0x02) != 0; 
            // Example: byte 4 = 0x1D gives FirstFrameAfterPowerup true, DataVolatile false and
            // BootCount (0x1D & 0x7C) >> 2 = 7. Bit 7 is ignored.
            var bootCount = bytes.Count < 5 ? (byte)0 : (byte)((byte)(bytes.Array[bytes.Offset + 4] & 0x7C) >> 2); 
            var sequenceNumber = bytes.Count < 9 ? (uint)0 : bytes.GetUInt32(5); 
            var timestamp = bytes.Count < 13 ? (uint)0 : bytes.GetUInt32(9); 
            var numberOfValidFrames = bytes.Count < 15 ? (ushort)0 : bytes.GetUInt16(13); 
            // Frame data starts after the fifteen fixed bytes. The slice points into the caller's
            // array rather than copying it, and its length comes from the header, cut short at
            // the end of bytes.
            var frameBytes = (Math.Min(length - 12, bytes.Count - 15) <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, Math.Min(length - 12, bytes.Count - 15))); 
            // The message ends length + 3 bytes in. With length 14 and 20 bytes given, the last 3
            // bytes are the remainder; with 17 bytes or fewer, nothing remains.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, (bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes));
        }

        public override string ToString()
        {
            // The parameterless form includes every frame byte in hex.
            return ToString(true);
        }

        /// <summary>
        /// Passing false leaves out the frame count and frame bytes, but the full raw message is
        /// still printed at the end.
        /// </summary>
        public string ToString(bool includeFrames)
        {
            var sb = new StringBuilder("MmsAdaptiveTuningAccumulatedLongPeriodModalityV2(");
            sb.Append($"Length: {Length}");
            sb.Append($", LastAvailableRecord: {LastAvailableRecord}");
            sb.Append($", RecordToFollow: {RecordToFollow}");
            sb.Append($", Interrupted: {Interrupted}");
            sb.Append($", RequestId: {RequestId}");
            sb.Append($", FirstFrameAfterPowerup: {FirstFrameAfterPowerup}");
            sb.Append($", DataVolatile: {DataVolatile}");
            sb.Append($", BootCount: {BootCount}");
            sb.Append($", SequenceNumber: {SequenceNumber}");
            sb.Append($", Timestamp: {Timestamp}");
            sb.Append($", NumberOfValidFrames: {NumberOfValidFrames}");
            if (includeFrames)
            {
                sb.Append($", FrameBytes: {FrameBytes.Count}");
                for (int __i = 0; __i < FrameBytes.Count; __i++) sb.Append(" 0x" + FrameBytes[__i].ToString("X2"));
            }
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }
        /// <summary>
        /// Returns the stored view of the input rather than bytes rebuilt by ToBytes, so it shows
        /// exactly what was parsed.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        /// <summary>
        /// This is a static identifier for the message type. FromBytes checks the literal command
        /// byte, not this value.
        /// </summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.AdaptiveTuningAccumulatedLongPeriod;
        private readonly ArraySegment<byte> _rawBytes;
    } 
}
