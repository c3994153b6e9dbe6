/*
 * Parses and builds a record with the same header layout as the activity-steps record but with
 * command id 240. Everything after the fixed 15 bytes is kept as an uninterpreted block of frame
 * bytes instead of being split into frame objects. The constructor runs FromBytes, copies the
 * tuple into read-only properties, range-checks the packed fields and trims its stored bytes to
 * its own record, returning whatever follows through remainingBytes. ToBytes writes the fields
 * back in the same order and appends the block unchanged.
 */
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class MmsAdaptiveTuningAccumulatedLongPeriodModalityV1 : IMmsAdaptiveTuningAccumulatedLongPeriodModalityV1
    {
        
        /// <summary>
        /// Identifies this record type. FromBytes and ToBytes use the literal 240 for the command
        /// byte.
        /// </summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.AdaptiveTuningAccumulatedLongPeriod;
        
        private readonly System.ArraySegment<byte> _rawBytes;
        public MmsAdaptiveTuningAccumulatedLongPeriodModalityV1(System.ArraySegment<byte> rawBytes, out System.ArraySegment<byte> remainingBytes)
        {
            var rest = FromBytes(rawBytes, out remainingBytes);
            // With trailing data, the stored segment ends where remainingBytes starts, length + 3
            // bytes in; a declared length of 20 keeps 23 bytes. Otherwise the input segment is
            // kept whole.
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
            FrameBytes = rest.FrameBytes;
            // RequestId and BootCount each come from five bits, so each is 0–31. The checks follow
            // assignment, and any failure throws out of the constructor.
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
        /// <summary>
        /// Holds the raw bytes after offset 15, neither split nor decoded. When present, they point
        /// into the parsed buffer's array.
        /// </summary>
        public IReadOnlyList<byte> FrameBytes { get; }
        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)
        {
            var outputBytes = new List<byte>();
            outputBytes.AddRange(240.ToBigEndianBytes(1)); // cmdId
            // The length field covers the 12 fixed bytes after it plus the block, so 8 frame bytes
            // give 20 and a 23-byte record.
            var length = (ushort)(12 + frameBytes.Count);
            outputBytes.AddRange(length.ToBigEndianBytes(2)); // length
            // Header byte 3: bits 0–2 are the LastAvailableRecord, RecordToFollow and Interrupted
            // flags, and bits 3–7 hold requestId, which must be 0–31 to fit.
            byte headerUInt8 = 0;
            if (lastAvailableRecord) headerUInt8 |= 1 << 0; // 0 is output index last to first in bit order from least significant to most significant.
            if (recordToFollow) headerUInt8 |= 1 << 1; // 1 is output index last to first in bit order from least significant to most significant.
            if (interrupted) headerUInt8 |= 1 << 2; // 2 is output index last to first in bit order from least significant to most significant.
            headerUInt8 |= (byte)(requestId << 3); // 3 is output index last to first in bit order from least significant to most significant.
            outputBytes.Add(headerUInt8);
            // Header byte 4: bits 0–1 are FirstFrameAfterPowerup and DataVolatile, and bits 2–6
            // hold bootCount, which must be 0–31.
            headerUInt8 = 0;
            if (firstFrameAfterPowerup) headerUInt8 |= 1 << 0; // 0 is output index last to first in bit order from least significant to most significant.
            if (dataVolatile) headerUInt8 |= 1 << 1; // 1 is output index last to first in bit order from least significant to most significant.
            headerUInt8 |= (byte)(bootCount << 2); // 2 is output index last to first in bit order from least significant to most significant.
            outputBytes.Add(headerUInt8);
            outputBytes.AddRange(sequenceNumber.ToBigEndianBytes(4)); // SequenceNumber 
            outputBytes.AddRange(timestamp.ToBigEndianBytes(4)); // Timestamp 
            outputBytes.AddRange(numberOfValidFrames.ToBigEndianBytes(2)); // NumberOfValidFrames 
            // The block is appended as is; numberOfValidFrames is written independently of the
            // block's size.
            outputBytes.AddRange(frameBytes);
            if (outputBytes.Count < 3) outputBytes.AddRange(new byte[3 - outputBytes.Count]);
            return outputBytes;
        }
        public static (ushort Length, bool LastAvailableRecord, bool RecordToFollow, bool Interrupted, byte RequestId, bool FirstFrameAfterPowerup, bool DataVolatile, byte BootCount, uint SequenceNumber, uint Timestamp, ushort NumberOfValidFrames, IReadOnlyList<byte> FrameBytes) FromBytes(System.ArraySegment<byte> bytes, out System.ArraySegment<byte> remainingBytes)
        {
            // Only the command id and the length field are required; later fields that are missing
            // default to zero or false.
            if (bytes.Count < 3) throw new System.ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsAdaptiveTuningAccumulatedLongPeriodModalityV1");
            if (bytes.Array[bytes.Offset] != 240) throw new PiccoloProtocolCommandException("Unexpected cmdId value", null);
            var length = bytes.GetUInt16(1, true);
            // The declared size is checked only for lengths above 12, which is when a frame block
            // is present.
            if (length > 12 && bytes.Count < length + 3) throw new System.ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the declared number of bytes for MmsAdaptiveTuningAccumulatedLongPeriodModalityV1");
            var lastAvailableRecord = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 1) != 0;
            var recordToFollow = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 2) != 0;
            var interrupted = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 4) != 0;
            // Mask 248 takes bits 3–7. For example, a byte of 0xF9 sets LastAvailableRecord,
            // clears the other two flags and gives a RequestId of 31.
            var requestId = bytes.Count < 4 ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 3] & 248) >> 3);
            var firstFrameAfterPowerup = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 1) != 0;
            var dataVolatile = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 2) != 0;
            // Mask 124 takes bits 2–6, so BootCount is 0–31 and bit 7 is ignored. For example, a
            // byte of 0x0D sets FirstFrameAfterPowerup, leaves DataVolatile clear and gives a
            // BootCount of 3.
            var bootCount = bytes.Count < 5 ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 4] & 124) >> 2);
            var sequenceNumber = bytes.Count < 9 ? 0 : bytes.GetUInt32(5, true);
            var timestamp = bytes.Count < 13 ? 0 : bytes.GetUInt32(9, true);
            var numberOfValidFrames = bytes.Count < 15 ? (ushort)0 : bytes.GetUInt16(13, true);
            // The block begins at offset 15 and is length − 12 bytes long; a length of 12 or less
            // yields an empty block.
            var frameBytes = length - 12 <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new System.ArraySegment<byte>(bytes.Array, bytes.Offset + 15, length - 12);
            // Anything past the record's length + 3 bytes is handed back for the next parse.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes);
        }
        public override string ToString()
        {
            return ToString(true);
        }
        /// <summary>
        /// With includeFrames set, the block size and each block byte (as 0xNN) are appended; the
        /// full record bytes are appended as hex either way.
        /// </summary>
        public string ToString(bool includeFrames)
        {
            var result = new StringBuilder(nameof(MmsAdaptiveTuningAccumulatedLongPeriodModalityV1) + "(");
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
                result.Append($", {nameof(FrameBytes)}: {FrameBytes.Count}");
                for (int i = 0; i < FrameBytes.Count; i++)
                {
                    result.Append(" 0x" + FrameBytes[i].ToString("X2"));
                }
            }
            result.Append($", ResponseBytes: [{_rawBytes.Count}] " + _rawBytes.ToHexString(" "));
            result.Append(")");
            return result.ToString();
        }
        /// <summary>
        /// Returns the trimmed record bytes stored by the constructor.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
