/*
 * Decodes and encodes one message tagged with command byte 0xef. It carries a two-byte length, two
 * bytes of packed flags and five-bit counters, a sequence number, a timestamp, a valid-frame count
 * and trailing frame bytes. The class implements both its own interface and IMmsBaseModalityV1.
 * The constructor calls the static FromBytes, which returns the fields as a nested tuple plus the
 * bytes after this message. The constructor then stores the consumed span for GetBytes and
 * ToString. ToBytes rebuilds the wire form from field values and computes the length field itself.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Every property is read-only and set once in the constructor.
    /// </summary>
    internal class MmsAdaptiveTuningAccumulatedShortPeriodModalityV1
        : IMmsAdaptiveTuningAccumulatedShortPeriodModalityV1
        , IMmsBaseModalityV1
    {
        public MmsAdaptiveTuningAccumulatedShortPeriodModalityV1(System.ArraySegment<byte> rawBytes, out System.ArraySegment<byte> remainingBytes)
        {
            // FromBytes throws before any field is assigned, so a short input or a mismatched
            // command byte produces no instance.
            var _temp = FromBytes(rawBytes, out remainingBytes); 
            // With the input at offset 0 and the tail starting at offset 15, _rawBytes is the
            // first 15 bytes. With no tail, it is the entire input segment.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Length = _temp.Item1;
            LastAvailableRecord = _temp.Item2; 
            RecordToFollow = _temp.Item3; 
            Interrupted = _temp.Item4; 
            RequestId = _temp.Item5; 
            FirstFrameAfterPowerup = _temp.Item6; 
            DataVolatile = _temp.Item7; 
            BootCount = _temp.Item8.Item1; 
            SequenceNumber = _temp.Item8.Item2; 
            Timestamp = _temp.Item8.Item3; 
            NumberOfValidFrames = _temp.Item8.Item4; 
            FrameBytes = _temp.Item8.Item5; 
            // The five-bit fields cannot decode above 31. The sequence, timestamp and frame-count
            // bounds cover their whole types.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, nameof(RequestId), 0x00, 0x1F); 
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), 0x00, 0x1F); 
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, nameof(SequenceNumber), 0x00, 0xFFFFFFFF); 
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, nameof(Timestamp), 0x00, 0xFFFFFFFF); 
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, nameof(NumberOfValidFrames), (ushort)0x00, (ushort)0xFFFF); 
        }

        /// <summary>
        /// This is the header value as received: the number of bytes after the command byte and the
        /// length field.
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
        /// This is a view into the array passed to the constructor, not a copy.
        /// </summary>
        public IReadOnlyList<byte> FrameBytes { get; }
        /// <summary>
        /// The length written is 12 plus the frame byte count, covering both flag bytes, the
        /// sequence number, the timestamp and the frame count. With no frames, the result is 15
        /// bytes with length 12.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)
        {
            var list = new List<byte> { };
            list.AddRange(0xef.ToBigEndianBytes(1)); 
            var length = (ushort)(12 + frameBytes.Count);
            list.AddRange(length.ToBigEndianBytes(2));
            var _temp = (byte) 0x00;
            if (lastAvailableRecord) _temp |= 0x01; 
            if (recordToFollow) _temp |= 0x02; 
            if (interrupted) _temp |= 0x04; 
            // requestId fills bits 3–7 above the three flags. Bits beyond the fifth are lost in
            // the byte cast.
            _temp |= (byte)(requestId << 3);
            list.Add(_temp);
            _temp = (byte) 0x00;
            if (firstFrameAfterPowerup) _temp |= 0x01; 
            if (dataVolatile) _temp |= 0x02; 
            // bootCount is shifted above the two flags. Values 0–31 land in bits 2–6, the bits
            // FromBytes reads back.
            _temp |= (byte)(bootCount << 2);
            list.Add(_temp);
            // The sequence number, timestamp and frame count are written big-endian, in the order
            // FromBytes expects at offsets 5, 9 and 13.
            list.AddRange(sequenceNumber.ToBigEndianBytes(4)); 
            list.AddRange(timestamp.ToBigEndianBytes(4)); 
            list.AddRange(numberOfValidFrames.ToBigEndianBytes(2)); 
            list.AddRange(frameBytes); 
            if (list.Count < 3) list.AddRange(new byte[3 - list.Count]);
            return list;
        }

        /// <summary>
        /// Only the command byte and the length field must be present. Each later field becomes
        /// false or zero when its byte lies beyond the segment.
        /// </summary>
        public static (ushort, bool, bool, bool, byte, bool, bool, (byte, uint, uint, ushort, IReadOnlyList<byte>)) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 3) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsAdaptiveTuningAccumulatedShortPeriodModalityV1");
            // The tag check happens before the other fields are decoded, so another message type
            // fails here.
            if (bytes.Array[bytes.Offset + 0] != 0xef) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            var length = bytes.GetUInt16(1); 
            var lastAvailableRecord = bytes.Count < 4 ? false : (bytes.Array[bytes.Offset + 3] & 0x01) != 0; 
            var recordToFollow = bytes.Count < 4 ? false : (bytes.Array[bytes.Offset + 3] & 0x02) != 0; 
            var interrupted = bytes.Count < 4 ? false : (bytes.Array[bytes.Offset + 3] & 0x04) != 0; 
            // Example: byte 3 = 0x0D gives LastAvailableRecord true, RecordToFollow false,
            // Interrupted true and RequestId (0x0D & 0xF8) >> 3 = 1.
            var requestId = bytes.Count < 4 ? (byte)0 : (byte)((byte)(bytes.Array[bytes.Offset + 3] & 0xF8) >> 3); 
            var firstFrameAfterPowerup = bytes.Count < 5 ? false : (bytes.Array[bytes.Offset + 4] & 0x01) != 0; 
            var dataVolatile = bytes.Count < 5 ? false : (bytes.Array[bytes.Offset + 4] & 0x02) != 0; 
            // Example: byte 4 = 0x7E gives FirstFrameAfterPowerup false, DataVolatile true and
            // BootCount (0x7E & 0x7C) >> 2 = 31.
            var bootCount = bytes.Count < 5 ? (byte)0 : (byte)((byte)(bytes.Array[bytes.Offset + 4] & 0x7C) >> 2); 
            var sequenceNumber = bytes.Count < 9 ? (uint)0 : bytes.GetUInt32(5); 
            var timestamp = bytes.Count < 13 ? (uint)0 : bytes.GetUInt32(9); 
            var numberOfValidFrames = bytes.Count < 15 ? (ushort)0 : bytes.GetUInt16(13); 
            // The frame bytes are a view on the caller's array, starting at offset 15 and sized by
            // the header length, capped at the bytes actually present.
            var frameLength = Math.Min(length - 12, bytes.Count - 15);
            // With length 12 and 18 bytes given, frameLength is min(0, 3) = 0, so FrameBytes is
            // the shared empty array.
            var frameBytes = (frameLength <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, frameLength)); 
            // In that example the message spans 15 bytes and the last 3 come back as the
            // remainder.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, (bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes));
        }

        public override string ToString()
        {
            // The parameterless form always includes the frame bytes.
            return ToString(true);
        }

        /// <summary>
        /// Passing false omits the frame listing only. The raw message hex is always appended.
        /// </summary>
        public string ToString(bool includeFrames)
        {
            var sb = new StringBuilder("MmsAdaptiveTuningAccumulatedShortPeriodModalityV1(");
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
        /// Returns the span captured at construction, so the bytes are the parsed ones rather than
        /// a rebuilt encoding.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        /// <summary>
        /// This identifier is not used by FromBytes, which compares against the literal byte.
        /// </summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.AdaptiveTuningAccumulatedShortPeriod;
        private readonly ArraySegment<byte> _rawBytes;
    } 
}
