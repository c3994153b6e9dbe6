/*
 * Parses and builds one 0xef-tagged message. The message has a length header, flag and counter
 * bytes, a sequence number, a timestamp, a valid-frame count and a run of frame bytes. The static
 * FromBytes does the decoding and returns a nested tuple plus the segment after the message. The
 * constructor copies the tuple into immutable properties and records the span it consumed for
 * GetBytes and ToString. ToBytes writes the same layout from values and derives the length header
 * from the frame count.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// All state is fixed at construction, and nothing is shared between instances except the
    /// caller's array.
    /// </summary>
    internal class MmsAdaptiveTuningAccumulatedShortPeriodModalityV2
        : IMmsAdaptiveTuningAccumulatedShortPeriodModalityV2
    {
        public MmsAdaptiveTuningAccumulatedShortPeriodModalityV2(System.ArraySegment<byte> rawBytes, out System.ArraySegment<byte> remainingBytes)
        {
            // Decoding comes first, so invalid input throws before any property exists.
            var _temp = FromBytes(rawBytes, out remainingBytes); 
            // _rawBytes is trimmed to end where the remainder begins. When nothing remains, it is
            // the whole input.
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
            // A five-bit field always decodes within 0–31. The remaining bounds equal the full
            // ranges of their types.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, nameof(RequestId), 0x00, 0x1F); 
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), 0x00, 0x1F); 
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, nameof(SequenceNumber), 0x00, 0xFFFFFFFF); 
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, nameof(Timestamp), 0x00, 0xFFFFFFFF); 
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, nameof(NumberOfValidFrames), (ushort)0x00, (ushort)0xFFFF); 
        }

        /// <summary>
        /// This is the length header as parsed, not checked against the actual segment size.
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
        /// This slices the caller's array without copying.
        /// </summary>
        public IReadOnlyList<byte> FrameBytes { get; }
        /// <summary>
        /// Produces the layout FromBytes reads. For example, 8 frame bytes give length 20 and a
        /// 23-byte list.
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
            // requestId takes bits 3–7. Only its low five bits survive the byte cast.
            _temp |= (byte)(requestId << 3);
            list.Add(_temp);
            _temp = (byte) 0x00;
            if (firstFrameAfterPowerup) _temp |= 0x01; 
            if (dataVolatile) _temp |= 0x02; 
            // bootCount is placed from bit 2. Values 0–31 occupy bits 2–6, matching the decode
            // mask 0x7C.
            _temp |= (byte)(bootCount << 2);
            list.Add(_temp);
            // These big-endian fields end up at offsets 5, 9 and 13.
            list.AddRange(sequenceNumber.ToBigEndianBytes(4)); 
            list.AddRange(timestamp.ToBigEndianBytes(4)); 
            list.AddRange(numberOfValidFrames.ToBigEndianBytes(2)); 
            list.AddRange(frameBytes); 
            if (list.Count < 3) list.AddRange(new byte[3 - list.Count]);
            return list;
        }

        /// <summary>
        /// Beyond the three-byte prefix, missing bytes do not throw. The affected fields read as
        /// false or zero.
        /// </summary>
        public static (ushort, bool, bool, bool, byte, bool, bool, (byte, uint, uint, ushort, IReadOnlyList<byte>)) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 3) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsAdaptiveTuningAccumulatedShortPeriodModalityV2");
            // The command byte must match before any field is decoded.
            if (bytes.Array[bytes.Offset + 0] != 0xef) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            var length = bytes.GetUInt16(1); 
            var lastAvailableRecord = bytes.Count < 4 ? false : (bytes.Array[bytes.Offset + 3] & 0x01) != 0; 
            var recordToFollow = bytes.Count < 4 ? false : (bytes.Array[bytes.Offset + 3] & 0x02) != 0; 
            var interrupted = bytes.Count < 4 ? false : (bytes.Array[bytes.Offset + 3] & 0x04) != 0; 
            // Example: byte 3 = 0xF9 gives LastAvailableRecord true, the other two flags false and
            // RequestId (0xF9 & 0xF8) >> 3 = 31.
            var requestId = bytes.Count < 4 ? (byte)0 : (byte)((byte)(bytes.Array[bytes.Offset + 3] & 0xF8) >> 3); 
            var firstFrameAfterPowerup = bytes.Count < 5 ? false : (bytes.Array[bytes.Offset + 4] & 0x01) != 0; 
            var dataVolatile = bytes.Count < 5 ? false : (bytes.Array[bytes.Offset + 4] & 0x02) != 0; 
            // Example: byte 4 = 0x83 gives both flags true and BootCount (0x83 & 0x7C) >> 2 = 0.
            // The set bit 7 is ignored.
            var bootCount = bytes.Count < 5 ? (byte)0 : (byte)((byte)(bytes.Array[bytes.Offset + 4] & 0x7C) >> 2); 
            var sequenceNumber = bytes.Count < 9 ? (uint)0 : bytes.GetUInt32(5); 
            var timestamp = bytes.Count < 13 ? (uint)0 : bytes.GetUInt32(9); 
            var numberOfValidFrames = bytes.Count < 15 ? (ushort)0 : bytes.GetUInt16(13); 
            // The frames are a slice of the caller's array, starting at offset 15 with a length of
            // the header length minus 12, limited to the bytes present in the segment.
            var frameCount = Math.Min(length - 12, bytes.Count - 15);
            // Take a 10-byte input whose header says length 20: frameCount is min(8, -5) = -5, so
            // FrameBytes is the shared empty array rather than a slice.
            var frameBytes = (frameCount <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, frameCount)); 
            // For that same input, 10 is not greater than 23, so no remainder is returned and
            // _rawBytes keeps all 10 bytes.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, (bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes));
        }

        public override string ToString()
        {
            // The parameterless form includes the frame bytes.
            return ToString(true);
        }

        /// <summary>
        /// Passing false leaves out the frames. The response bytes are still listed.
        /// </summary>
        public string ToString(bool includeFrames)
        {
            var sb = new StringBuilder("MmsAdaptiveTuningAccumulatedShortPeriodModalityV2(");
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
        /// The returned bytes are exactly the span consumed during parsing.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        /// <summary>
        /// This is a static type identifier, separate from the literal tag byte that FromBytes
        /// checks.
        /// </summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.AdaptiveTuningAccumulatedShortPeriod;
        private readonly ArraySegment<byte> _rawBytes;
    } 
}
