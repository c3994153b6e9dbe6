/*
 * Decodes and encodes one input-levels upon-trigger modality record, using the same byte layout as
 * the short-period record but a different command identifier. FromBytes pulls a header, two packed
 * flag bytes, three counters and the frame bytes out of a segment, tolerating short input by
 * defaulting missing fields. The constructor stores those values, checks the five-bit fields, and
 * keeps only the bytes this record spans. The rest is handed back through remainingBytes so that
 * the next record can be parsed from there. ToBytes produces the inverse encoding from separate
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class MmsInputLevelsUponTriggerModalityV1 : IMmsInputLevelsUponTriggerModalityV1
    {
        /// <summary>
        /// The value FromBytes requires in byte 0 and ToBytes places there; any other first byte
        /// makes parsing throw.
        /// </summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.InputLevelsUponTrigger;

        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Parsing happens before any property is assigned, so a too-short segment or foreign
        /// command byte throws out of the constructor with no object created.
        /// </summary>
        public MmsInputLevelsUponTriggerModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (ushort length, bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, (byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)) = FromBytes(rawBytes, out remainingBytes);

            // The slice runs from the input's start to the remainder's offset, which relies on the
            // remainder lying in the same array; it equals length plus 3 bytes when something
            // follows.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            Length = length;
            LastAvailableRecord = lastAvailableRecord;
            RecordToFollow = recordToFollow;
            Interrupted = interrupted;
            RequestId = requestId;
            FirstFrameAfterPowerup = firstFrameAfterPowerup;
            DataVolatile = dataVolatile;

            BootCount = bootCount;
            SequenceNumber = sequenceNumber;
            Timestamp = timestamp;
            NumberOfValidFrames = numberOfValidFrames;
            FrameBytes = frameBytes;

            // Both checks use 31 as the maximum because request id occupies bits 3 to 7 of byte 3
            // and boot count bits 2 to 6 of byte 4.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, nameof(RequestId), (byte)0, (byte)((1 << 5) - 1));
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), (byte)0, (byte)((1 << 5) - 1));
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, nameof(SequenceNumber), 0u, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, nameof(Timestamp), 0u, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, nameof(NumberOfValidFrames), (ushort)0, ushort.MaxValue);
        }

        /// <summary>
        /// Declared length from the header, which can differ from the bytes actually present when
        /// the input is truncated.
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
        public IReadOnlyList<byte> FrameBytes { get; }

        /// <summary>
        /// Arguments are packed as given; the length field is derived from the frame count rather
        /// than supplied by the caller.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)
        {
            var rawBytes = new List<byte>();

            rawBytes.AddRange(((int)CmdId).ToBigEndianBytes(1));

            // The twelve comes from two flag bytes, four-byte sequence number, four-byte timestamp
            // and two-byte frame count; 4 frame bytes give 16 and a 19-byte record.
            var length = (ushort)(1 + 8 + 1 + 2 + frameBytes.Count);

            rawBytes.AddRange(length.ToBigEndianBytes(2));
            var b = (byte)0;
            if (lastAvailableRecord) { b |= (1 << 0); }
            if (recordToFollow) { b |= (1 << 1); }
            if (interrupted) { b |= (1 << 2); }
            b |= (byte)(requestId << 3);
            rawBytes.Add(b);
            // The accumulator is cleared so bits of the first flag byte do not leak into the
            // second.
            b = 0;
            if (firstFrameAfterPowerup) { b |= (1 << 0); }
            if (dataVolatile) { b |= (1 << 1); }
            b |= (byte)(bootCount << 2);
            rawBytes.Add(b);
            rawBytes.AddRange(sequenceNumber.ToBigEndianBytes(4));
            rawBytes.AddRange(timestamp.ToBigEndianBytes(4));
            rawBytes.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
            rawBytes.AddRange(frameBytes);

            if (rawBytes.Count < 3) { rawBytes.AddRange(new byte[3 - rawBytes.Count]); }
            return rawBytes;
        }

        /// <summary>
        /// Needs at least three bytes for the command byte and length. Later fields are each
        /// guarded by a size check, so a segment of 3 to 14 bytes parses with zeros and false in
        /// the missing places.
        /// </summary>
        public static (ushort length, bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, (byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 3) { throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsInputLevelsUponTriggerModalityV1"); }

            if (bytes.Array[bytes.Offset] != (byte)CmdId) { throw new PiccoloProtocolCommandException("Unexpected cmdId value"); }

            ushort length = bytes.GetUInt16(1);
            var lastAvailableRecord = bytes.Count >= 4 && ((bytes.Array[bytes.Offset + 3] & (1 << 0)) != 0);
            var recordToFollow = bytes.Count >= 4 && ((bytes.Array[bytes.Offset + 3] & (1 << 1)) != 0);
            var interrupted = bytes.Count >= 4 && ((bytes.Array[bytes.Offset + 3] & (1 << 2)) != 0);
            // For a byte of 0x0B, LastAvailableRecord and RecordToFollow are true, Interrupted is
            // false, and 0x08 shifted right by 3 gives request id 1.
            var requestId = (bytes.Count < 4) ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 3] & 0xF8) >> 3);
            var firstFrameAfterPowerup = bytes.Count >= 5 && ((bytes.Array[bytes.Offset + 4] & (1 << 0)) != 0);
            var dataVolatile = bytes.Count >= 5 && ((bytes.Array[bytes.Offset + 4] & (1 << 1)) != 0);
            // For 0x7E, FirstFrameAfterPowerup is false, DataVolatile is true, and 0x7C shifted
            // right by 2 gives boot count 31.
            var bootCount = (bytes.Count < 5) ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 4] & 0x7C) >> 2);
            // Each multi-byte field is read only if its last byte is present: the sequence number
            // needs 9 bytes, the timestamp 13, the frame count 15.
            uint sequenceNumber = (bytes.Count < 9) ? 0u : bytes.GetUInt32(5);
            uint timestamp = (bytes.Count < 13) ? 0u : bytes.GetUInt32(9);
            ushort numberOfValidFrames = (bytes.Count < 15) ? (ushort)0 : bytes.GetUInt16(13);
            // Twelve fixed bytes follow the header, so frames take length minus 12 bytes starting
            // at offset fifteen, cut at the segment's end.
            var frameCount = Math.Min(length - 12, bytes.Count - 15);
            // A length of 32 on a 20-byte segment gives min(20, 5), so only 5 frame bytes are
            // exposed.
            var frameBytes = (frameCount <= 0) ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, frameCount);

            // A 25-byte segment with length 16 leaves 6 bytes after the 19-byte record.
            remainingBytes = (bytes.Count > length + 3) ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, (bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes));
        }

        public override string ToString()
        {
            return ToString(true);
        }

        public string ToString(bool includeFrames)
        {
            var sb = new StringBuilder("MmsInputLevelsUponTriggerModalityV1(");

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
                for (var i = 0; i < FrameBytes.Count; i++) { sb.Append(" 0x" + FrameBytes[i].ToString("X2")); }
            }
            // Raw bytes are appended in every case, whichever way includeFrames is set.
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");

            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Hands out the received slice, not a fresh encoding from ToBytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
