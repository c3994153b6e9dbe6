/*
 * Decodes and encodes one multi-channel expansion and compression output-limiting gain long-period
 * modality record, sharing the layout of the other modality records with its own command
 * identifier. The constructor calls FromBytes, copies the tuple into read-only properties, and
 * validates the five-bit request id and boot count. It keeps the exact slice of the caller's array
 * the record occupies and passes back any following bytes through remainingBytes. ToBytes
 * serialises the same fields in the same order, and ToString renders the decoded values along with
 * a hex dump of the kept bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class MmsMultiChannelExpansionAndCompressionOutputLimitingGainLongPeriodModalityV1 : IMmsMultiChannelExpansionAndCompressionOutputLimitingGainLongPeriodModalityV1
    {
        /// <summary>
        /// FromBytes compares byte 0 against this value cast to a byte and throws a protocol
        /// command exception on mismatch.
        /// </summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.MultiChannelExpansionAndCompressionOutputLimitingGainLongPeriod;

        /// <summary>
        /// Covers length plus 3 bytes when more data follows, otherwise the whole segment passed
        /// in; backs both GetBytes and the hex part of ToString.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Besides building the object, the constructor advances the caller: remainingBytes is
        /// where the next record starts, or empty.
        /// </summary>
        public MmsMultiChannelExpansionAndCompressionOutputLimitingGainLongPeriodModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (ushort length, bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, (byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)) = FromBytes(rawBytes, out remainingBytes);

            // With length 12 and a 20-byte segment, the remainder is 5 bytes at offset 15, so this
            // record keeps 15 bytes.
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

            // The parse masks five bits for each of these, giving the 0 to 31 range checked here.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, nameof(RequestId), (byte)0, (byte)((1 << 5) - 1));
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), (byte)0, (byte)((1 << 5) - 1));
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, nameof(SequenceNumber), 0u, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, nameof(Timestamp), 0u, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, nameof(NumberOfValidFrames), (ushort)0, ushort.MaxValue);
        }

        /// <summary>
        /// Value of the two-byte length field; the command byte and the field itself are not
        /// counted in it.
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
        /// requestId and bootCount are shifted into their bit fields unchecked, so values above 31
        /// do not round-trip.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)
        {
            var rawBytes = new List<byte>();

            rawBytes.AddRange(((int)CmdId).ToBigEndianBytes(1));

            // A record with no frames has length 12 and is 15 bytes on the wire.
            var length = (ushort)(1 + 8 + 1 + 2 + frameBytes.Count);

            rawBytes.AddRange(length.ToBigEndianBytes(2));
            // Bits 0, 1 and 2 carry LastAvailableRecord, RecordToFollow and Interrupted in that
            // order, matching the masks in FromBytes.
            var b = (byte)0;
            if (lastAvailableRecord) { b |= (1 << 0); }
            if (recordToFollow) { b |= (1 << 1); }
            if (interrupted) { b |= (1 << 2); }
            b |= (byte)(requestId << 3);
            rawBytes.Add(b);
            // Bit 7 of this byte is left clear; FromBytes ignores it.
            b = 0;
            if (firstFrameAfterPowerup) { b |= (1 << 0); }
            if (dataVolatile) { b |= (1 << 1); }
            b |= (byte)(bootCount << 2);
            rawBytes.Add(b);
            rawBytes.AddRange(sequenceNumber.ToBigEndianBytes(4));
            rawBytes.AddRange(timestamp.ToBigEndianBytes(4));
            rawBytes.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
            rawBytes.AddRange(frameBytes);

            // Guarantees the three-byte minimum checked at the top of FromBytes.
            if (rawBytes.Count < 3) { rawBytes.AddRange(new byte[3 - rawBytes.Count]); }
            return rawBytes;
        }

        /// <summary>
        /// Returns the decoded fields as a nested tuple and sets remainingBytes to the bytes after
        /// the record. Integer fields are read at fixed offsets and default to zero when the
        /// segment ends before them.
        /// </summary>
        public static (ushort length, bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, (byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 3) { throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsMultiChannelExpansionAndCompressionOutputLimitingGainLongPeriodModalityV1"); }

            if (bytes.Array[bytes.Offset] != (byte)CmdId) { throw new PiccoloProtocolCommandException("Unexpected cmdId value"); }

            // Lengths below 12 make the frame expression below negative, which yields no frames.
            ushort length = bytes.GetUInt16(1);
            var lastAvailableRecord = bytes.Count >= 4 && ((bytes.Array[bytes.Offset + 3] & (1 << 0)) != 0);
            var recordToFollow = bytes.Count >= 4 && ((bytes.Array[bytes.Offset + 3] & (1 << 1)) != 0);
            var interrupted = bytes.Count >= 4 && ((bytes.Array[bytes.Offset + 3] & (1 << 2)) != 0);
            // A byte of 0xFF sets all three flags and gives request id 31.
            var requestId = (bytes.Count < 4) ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 3] & 0xF8) >> 3);
            var firstFrameAfterPowerup = bytes.Count >= 5 && ((bytes.Array[bytes.Offset + 4] & (1 << 0)) != 0);
            var dataVolatile = bytes.Count >= 5 && ((bytes.Array[bytes.Offset + 4] & (1 << 1)) != 0);
            // A byte of 0x83 sets both flags and gives boot count 0, because bit 7 falls outside
            // the mask.
            var bootCount = (bytes.Count < 5) ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 4] & 0x7C) >> 2);
            // Offsets 5 to 8 hold the sequence number, 9 to 12 the timestamp and 13 to 14 the
            // valid-frame count.
            uint sequenceNumber = (bytes.Count < 9) ? 0u : bytes.GetUInt32(5);
            uint timestamp = (bytes.Count < 13) ? 0u : bytes.GetUInt32(9);
            ushort numberOfValidFrames = (bytes.Count < 15) ? (ushort)0 : bytes.GetUInt16(13);
            // A declared length of 12 or less yields no frames; otherwise up to length minus 12 bytes
            // are taken from offset fifteen, limited to the bytes present.
            var frameBytes = (length - 12 <= 0 || bytes.Count <= 15) ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, Math.Min(length - 12, bytes.Count - 15));

            // With length 10 on a 20-byte segment the record spans 13 bytes and the remaining 7
            // are returned; a 15-byte segment with length 12 returns nothing.
            remainingBytes = (bytes.Count > length + 3) ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, (bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes));
        }

        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// The frame section is optional, but the raw hex at the end always shows every kept byte.
        /// </summary>
        public string ToString(bool includeFrames)
        {
            var sb = new StringBuilder("MmsMultiChannelExpansionAndCompressionOutputLimitingGainLongPeriodModalityV1(");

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
            // Length in brackets is the kept slice's size, which can exceed Length plus 3 only if
            // extra bytes arrived with no following record.
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");

            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// The kept slice as received rather than a fresh encoding from ToBytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
