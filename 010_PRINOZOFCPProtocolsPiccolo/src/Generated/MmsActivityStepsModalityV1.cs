/*
 * Parses and builds the Piccolo activity-steps record. The record is laid out as a one-byte
 * command id of 1, a two-byte declared length, two packed header bytes, sequence number,
 * timestamp, valid-frame count, and then one byte of steps per frame. The record constructor runs
 * FromBytes, copies the returned tuple into read-only properties and range-checks the packed
 * fields. It keeps only its own bytes and hands the rest of the buffer back through
 * remainingBytes, so several records can be read from one buffer in turn. Frame bytes go to
 * MmsActivityStepsModalityV1Frame.ArrayFromBytes, and ToBytes writes the same layout in the same
 * order.
 */
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class MmsActivityStepsModalityV1 : IMmsActivityStepsModalityV1
    {
        
        /// <summary>
        /// Ties this record type to its modality identifier. The byte that FromBytes checks and
        /// ToBytes writes is the literal 1, not a value read from this property.
        /// </summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.ActivitySteps;
        
        private readonly System.ArraySegment<byte> _rawBytes;
        public MmsActivityStepsModalityV1(System.ArraySegment<byte> rawBytes, out System.ArraySegment<byte> remainingBytes)
        {
            var rest = FromBytes(rawBytes, out remainingBytes);
            // When more data follows, the stored segment is cut to end where remainingBytes
            // starts, which is length + 3 bytes in; a declared length of 15 keeps 18 bytes. With
            // nothing left over, the whole input segment is kept.
            _rawBytes = remainingBytes.Count > 0
                ? new System.ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
            Length = rest.Length;
            LastAvailableRecord = rest.LastAvailableRecord;
            RecordToFollow = rest.RecordToFollow;
            Interrupted = rest.Interrupted;
            RequestId = rest.RequestId;
            FirstFrameAfterPowerup = rest.FirstFrameAfterPowerup;
            DataVolatile = rest.DataVolatile;
            BootCount = rest.BootCount;
            SequenceNumber = rest.SequenceNumber;
            Timestamp = rest.Timestamp;
            NumberOfValidFrames = rest.NumberOfValidFrames;
            Frame = rest.Frame;
            // RequestId and BootCount each come from five header bits, hence the 0–31 limit. These
            // checks run after every property is set, so a failing value throws out of the
            // constructor and no instance is returned.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, nameof(RequestId), (byte)(0), (byte)(31));
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), (byte)(0), (byte)(31));
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, nameof(SequenceNumber), 0, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, nameof(Timestamp), 0, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, nameof(NumberOfValidFrames), (ushort)(0), (ushort)(65535));
        }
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
        public IReadOnlyList<IMmsActivityStepsModalityV1Frame> Frame { get; }
        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<IMmsActivityStepsModalityV1Frame> frame)
        {
            var outputBytes = new List<byte>();
            outputBytes.AddRange(1.ToBigEndianBytes(1)); // cmdId
            // The declared length counts everything after the length field: 2 header bytes, then 4
            // + 4 + 2 bytes of counters, then one byte per frame. Three frames give 12 + 3 = 15
            // and an 18-byte record.
            var length = (ushort)(12 + frame.Count);
            outputBytes.AddRange(length.ToBigEndianBytes(2)); // length
            // First header byte: bit 0 is LastAvailableRecord, bit 1 is RecordToFollow, bit 2 is
            // Interrupted, and bits 3–7 hold RequestId. requestId has to be 0–31 for its shifted
            // value to fit in the byte.
            byte headerUInt8 = 0;
            if (lastAvailableRecord) headerUInt8 |= 1 << 0; // 0 is output index last to first in bit order from least significant to most significant.
            if (recordToFollow) headerUInt8 |= 1 << 1; // 1 is output index last to first in bit order from least significant to most significant.
            if (interrupted) headerUInt8 |= 1 << 2; // 2 is output index last to first in bit order from least significant to most significant.
            headerUInt8 |= (byte)(requestId << 3); // 3 is output index last to first in bit order from least significant to most significant.
            outputBytes.Add(headerUInt8);
            // Second header byte: bit 0 is FirstFrameAfterPowerup, bit 1 is DataVolatile, and bits
            // 2–6 hold BootCount. A bootCount of 0–31 leaves bit 7 clear, and FromBytes masks that
            // bit off.
            headerUInt8 = 0;
            if (firstFrameAfterPowerup) headerUInt8 |= 1 << 0; // 0 is output index last to first in bit order from least significant to most significant.
            if (dataVolatile) headerUInt8 |= 1 << 1; // 1 is output index last to first in bit order from least significant to most significant.
            headerUInt8 |= (byte)(bootCount << 2); // 2 is output index last to first in bit order from least significant to most significant.
            outputBytes.Add(headerUInt8);
            outputBytes.AddRange(sequenceNumber.ToBigEndianBytes(4)); // SequenceNumber 
            outputBytes.AddRange(timestamp.ToBigEndianBytes(4)); // Timestamp 
            // NumberOfValidFrames is written exactly as given and is not derived from frame.Count,
            // so the two values can differ.
            outputBytes.AddRange(numberOfValidFrames.ToBigEndianBytes(2)); // NumberOfValidFrames 
            foreach (var structureValue in frame)
            {
                outputBytes.AddRange(MmsActivityStepsModalityV1Frame.ToBytes(structureValue.Steps)); // Steps
            }

            if (outputBytes.Count < 3) outputBytes.AddRange(new byte[3 - outputBytes.Count]);
            return outputBytes;
        }
        public static (ushort Length, bool LastAvailableRecord, bool RecordToFollow, bool Interrupted, byte RequestId, bool FirstFrameAfterPowerup, bool DataVolatile, byte BootCount, uint SequenceNumber, uint Timestamp, ushort NumberOfValidFrames, IReadOnlyList<IMmsActivityStepsModalityV1Frame> Frame) FromBytes(System.ArraySegment<byte> bytes, out System.ArraySegment<byte> remainingBytes)
        {
            // The command id plus the length field are the only hard minimum. Fields beyond the
            // supplied bytes read as zero or false rather than throwing.
            if (bytes.Count < 3) throw new System.ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsActivityStepsModalityV1");
            if (bytes.Array[bytes.Offset] != 1) throw new PiccoloProtocolCommandException("Unexpected cmdId value", null);
            var length = bytes.GetUInt16(1, true);
            // The declared size is enforced only when length is above 12, that is, when frames are
            // present. A record that declares 12 or less may be shorter than 15 bytes and then
            // gets defaults for its missing fields.
            if (length > 12 && bytes.Count < length + 3) throw new System.ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the declared number of bytes for MmsActivityStepsModalityV1");
            var lastAvailableRecord = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 1) != 0;
            var recordToFollow = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 2) != 0;
            var interrupted = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 4) != 0;
            // Example: if byte 3 is 0x2B, LastAvailableRecord and RecordToFollow are set and
            // Interrupted is clear. RequestId is (0x2B & 248) >> 3 = 40 >> 3 = 5.
            var requestId = bytes.Count < 4 ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 3] & 248) >> 3);
            var firstFrameAfterPowerup = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 1) != 0;
            var dataVolatile = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 2) != 0;
            // Mask 124 keeps bits 2–6, so BootCount ranges 0–31 and bit 7 of byte 4 is ignored.
            var bootCount = bytes.Count < 5 ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 4] & 124) >> 2);
            var sequenceNumber = bytes.Count < 9 ? 0 : bytes.GetUInt32(5, true);
            var timestamp = bytes.Count < 13 ? 0 : bytes.GetUInt32(9, true);
            var numberOfValidFrames = bytes.Count < 15 ? (ushort)0 : bytes.GetUInt16(13, true);
            // Frames start at offset 15 and span length − 12 bytes, one frame per byte. A declared
            // length of 15 yields three frames, read from offsets 15, 16 and 17.
            var frame = MmsActivityStepsModalityV1Frame.ArrayFromBytes(length - 12 <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new System.ArraySegment<byte>(bytes.Array, bytes.Offset + 15, length - 12));
            // Bytes past the record's length + 3 bytes are returned for the next parse; if there
            // are none, an empty segment is returned.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, bootCount, sequenceNumber, timestamp, numberOfValidFrames, frame);
        }
        public override string ToString()
        {
            return ToString(true);
        }
        /// <summary>
        /// With includeFrames false the per-frame listing is left out, while the raw record bytes
        /// are still appended as hex.
        /// </summary>
        public string ToString(bool includeFrames)
        {
            var result = new StringBuilder(nameof(MmsActivityStepsModalityV1) + "(");
            result.Append($"{nameof(Length)}: {Length}");
            result.Append($", {nameof(LastAvailableRecord)}: {LastAvailableRecord}");
            result.Append($", {nameof(RecordToFollow)}: {RecordToFollow}");
            result.Append($", {nameof(Interrupted)}: {Interrupted}");
            result.Append($", {nameof(RequestId)}: {RequestId}");
            result.Append($", {nameof(FirstFrameAfterPowerup)}: {FirstFrameAfterPowerup}");
            result.Append($", {nameof(DataVolatile)}: {DataVolatile}");
            result.Append($", {nameof(BootCount)}: {BootCount}");
            result.Append($", {nameof(SequenceNumber)}: {SequenceNumber}");
            result.Append($", {nameof(Timestamp)}: {Timestamp}");
            result.Append($", {nameof(NumberOfValidFrames)}: {NumberOfValidFrames}");
            if (includeFrames)
            {
                // AppendLine puts the count and then each frame on its own line.
                result.AppendLine($", {nameof(Frame)}: {Frame.Count}");
                for (int index = 0; index < Frame.Count; index++)
                {
                    result.Append($"[{index}]: ");
                    result.AppendLine(Frame[index].ToString());
                }
            }
            result.Append($", ResponseBytes: [{_rawBytes.Count}] " + _rawBytes.ToHexString(" "));
            result.Append(")");
            return result.ToString();
        }
        /// <summary>
        /// Returns the record's own bytes as trimmed in the constructor, not a fresh encoding.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
    /// <summary>
    /// A single-byte wrapper: the constructor reads the first byte of its segment as Steps and
    /// keeps the segment for GetBytes.
    /// </summary>
    internal class MmsActivityStepsModalityV1Frame : IMmsActivityStepsModalityV1Frame
    {
        private readonly System.ArraySegment<byte> _rawBytes;
        public MmsActivityStepsModalityV1Frame(System.ArraySegment<byte> rawBytes)
        {
            var rest = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            Steps = rest;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Steps, nameof(Steps), (byte)(0), (byte)(255));
        }
        public byte Steps { get; }
        public static IReadOnlyList<byte> ToBytes(byte steps)
        {
            var outputBytes = new List<byte>();
            outputBytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(steps, 1));
            if (outputBytes.Count < 1) outputBytes.AddRange(new byte[1 - outputBytes.Count]);
            return outputBytes;
        }
        public static byte FromBytes(System.ArraySegment<byte> bytes)
        {
            return bytes.Array[bytes.Offset];
        }
        /// <summary>
        /// Produces one frame per input byte. The empty segment that FromBytes passes for a length
        /// of 12 or less produces an empty array. The frames share the caller's array.
        /// </summary>
        public static IMmsActivityStepsModalityV1Frame[] ArrayFromBytes(System.ArraySegment<byte> bytes)
        {
            var list = new MmsActivityStepsModalityV1Frame[bytes.Count / 1];
            var listIndex = 0;
            int i;
            for (i = 0; i < bytes.Count; i++)
            {
                if (bytes.Count - i < 1) break;
                list[listIndex++] = new MmsActivityStepsModalityV1Frame(new System.ArraySegment<byte>(bytes.Array, bytes.Offset + i, 1));
            }

            return list;
        }
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            var other = obj as MmsActivityStepsModalityV1Frame;
            if (other == null) return false;
            return Equals(Steps, other.Steps);
        }

        /// <summary>
        /// The hash follows Equals, which compares Steps alone; a Steps value of 2 gives 794.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 0;
            hashCode = hashCode ^ (Steps.GetHashCode() * 397);
            return hashCode;
        }

        public override string ToString()
        {
            var result = new StringBuilder(nameof(MmsActivityStepsModalityV1Frame) + "(");
            result.Append($"{nameof(Steps)}: {Steps}");
            result.Append(")");
            return result.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
