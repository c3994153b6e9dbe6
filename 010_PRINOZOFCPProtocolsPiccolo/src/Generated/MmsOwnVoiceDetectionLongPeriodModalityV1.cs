/*
 * Parses and builds a variable-length own-voice-detection record framed like the on-demand
 * temperature record. It has a command byte that must be 242, a big-endian 16-bit length covering
 * everything after the first three bytes, two packed flag/counter octets, sequence number,
 * timestamp and frame count, then a frame area. Here the frame area is not decoded: FromBytes
 * exposes it as a raw byte segment in FrameBytes. The constructor calls FromBytes, keeps only the
 * bytes this record used, and passes back through remainingBytes whatever follows so the caller
 * can parse the next record. ToBytes writes the same layout from header values and a byte list.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

#pragma warning disable 1591

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class MmsOwnVoiceDetectionLongPeriodModalityV1: IMmsOwnVoiceDetectionLongPeriodModalityV1
    {
		/// <summary>
		/// Holds this record's bytes only (length + 3 from the start) when the input continued;
		/// otherwise it holds the whole input segment.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;

        public MmsOwnVoiceDetectionLongPeriodModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // FromBytes throws on a buffer under 3 bytes, a command byte other than 242 or a frame
            // area shorter than the length claims, and it does so before any property is assigned.
            var parsedResult = FromBytes(rawBytes, out remainingBytes);

            // When a following record exists, its offset minus the input offset is this record's
            // size: e.g. 20 frame bytes give length 32, so 35 bytes are kept. An empty remainder
            // is a new segment over an empty array with Offset 0, so that case keeps rawBytes
            // rather than subtracting offsets.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;

            Length = parsedResult.Length;
            LastAvailableRecord = parsedResult.LastAvailableRecord;
            RecordToFollow = parsedResult.RecordToFollow;
            Interrupted = parsedResult.Interrupted;
            RequestId = parsedResult.RequestId;
            FirstFrameAfterPowerup = parsedResult.FirstFrameAfterPowerup;
            DataVolatile = parsedResult.DataVolatile;
            BootCount = parsedResult.BootCount;
            SequenceNumber = parsedResult.SequenceNumber;
            Timestamp = parsedResult.Timestamp;
            NumberOfValidFrames = parsedResult.NumberOfValidFrames;
            FrameBytes = parsedResult.FrameBytes;

            // The 5-bit masks in FromBytes keep RequestId and BootCount within 0..31 for decoded
            // input.
            RequestId.ThrowIfOutOfBounds(nameof(RequestId), 0, 31);
            BootCount.ThrowIfOutOfBounds(nameof(BootCount), 0, 31);
            SequenceNumber.ThrowIfOutOfBounds(nameof(SequenceNumber), 0, uint.MaxValue);
            Timestamp.ThrowIfOutOfBounds(nameof(Timestamp), 0, uint.MaxValue);
            NumberOfValidFrames.ThrowIfOutOfBounds(nameof(NumberOfValidFrames), 0, ushort.MaxValue);

        }

        public UInt16 Length { get; }
        public Boolean LastAvailableRecord { get; }
        public Boolean RecordToFollow { get; }
        public Boolean Interrupted { get; }
        public Byte RequestId { get; }
        public Boolean FirstFrameAfterPowerup { get; }
        public Boolean DataVolatile { get; }
        public Byte BootCount { get; }
        public UInt32 SequenceNumber { get; }
        public UInt32 Timestamp { get; }
        public UInt16 NumberOfValidFrames { get; }
        /// <summary>
        /// A segment over the input buffer covering length − 12 bytes from offset 15. It is empty
        /// when length is 12 or less.
        /// </summary>
        public IReadOnlyList<Byte> FrameBytes { get; }

        public static IReadOnlyList<Byte> ToBytes(
            Boolean lastAvailableRecord,
            Boolean recordToFollow,
            Boolean interrupted,
            Byte requestId,
            Boolean firstFrameAfterPowerup,
            Boolean dataVolatile,
            Byte bootCount,
            UInt32 sequenceNumber,
            UInt32 timestamp,
            UInt16 numberOfValidFrames,
            IReadOnlyList<Byte> frameBytes)
        {
            var buffer = new List<Byte>();

            // Serialize CmdId
            buffer.AddRange(242.ToBigEndianBytes(1));

            // Serialize Length
            UInt16 length = (UInt16) (12 + frameBytes.Count);
            // Length is the 12 fixed bytes after the length field plus the raw frame bytes; e.g.
            // 20 frame bytes give 32. The UInt16 cast wraps once frameBytes exceeds 65523 bytes.
            buffer.AddRange(length.ToBigEndianBytes(2));

            // Serialize boolean octet LastAvailableRecord, RecordToFollow, Interrupted, RequestId
            Byte lastAvailableRecordRecordToFollowInterruptedRequestIdOctet = 0x00;
            // Bits 0–2 hold the flags and bits 3–7 the request id. The Byte cast drops any
            // requestId bits above bit 4.
            if (lastAvailableRecord) lastAvailableRecordRecordToFollowInterruptedRequestIdOctet |= 1 << 0;
            if (recordToFollow) lastAvailableRecordRecordToFollowInterruptedRequestIdOctet |= 1 << 1;
            if (interrupted) lastAvailableRecordRecordToFollowInterruptedRequestIdOctet |= 1 << 2;
            lastAvailableRecordRecordToFollowInterruptedRequestIdOctet |= (Byte) (requestId << 3);
            buffer.Add(lastAvailableRecordRecordToFollowInterruptedRequestIdOctet);

            // Serialize boolean octet FirstFrameAfterPowerup, DataVolatile, BootCount
            Byte firstFrameAfterPowerupDataVolatileBootCountOctet = 0x00;
            // Bits 0–1 hold the flags and bits 2–6 the boot count. FromBytes reads the count back
            // through mask 0x7c, so bootCount 0..31 round-trips.
            if (firstFrameAfterPowerup) firstFrameAfterPowerupDataVolatileBootCountOctet |= 1 << 0;
            if (dataVolatile) firstFrameAfterPowerupDataVolatileBootCountOctet |= 1 << 1;
            firstFrameAfterPowerupDataVolatileBootCountOctet |= (Byte) (bootCount << 2);
            buffer.Add(firstFrameAfterPowerupDataVolatileBootCountOctet);

            // Serialize SequenceNumber
            buffer.AddRange(sequenceNumber.ToBigEndianBytes(4));

            // Serialize Timestamp
            buffer.AddRange(timestamp.ToBigEndianBytes(4));

            // Serialize NumberOfValidFrames
            buffer.AddRange(numberOfValidFrames.ToBigEndianBytes(2));

            // Serialize frameBytes
            buffer.AddRange(frameBytes);

            // Ensure we've populated at least 3 bytes
            while (buffer.Count < 3)
                buffer.Add(0);

            return buffer;
        }

        public static (
            UInt16 Length,
            Boolean LastAvailableRecord,
            Boolean RecordToFollow,
            Boolean Interrupted,
            Byte RequestId,
            Boolean FirstFrameAfterPowerup,
            Boolean DataVolatile,
            Byte BootCount,
            UInt32 SequenceNumber,
            UInt32 Timestamp,
            UInt16 NumberOfValidFrames,
            IReadOnlyList<Byte> FrameBytes
        ) FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            // Only the command byte and length are required. Each later header field falls back to
            // zero or false when the buffer ends before it.
            if (bytes.Count < 3)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsOwnVoiceDetectionLongPeriodModalityV1");

            // Parse and validate CmdId
            if (bytes.Array[bytes.Offset] != 242)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            // Parse Length
            UInt16 length = bytes.GetUInt16(1, true);

            // Parse boolean octet LastAvailableRecord, RecordToFollow, Interrupted, RequestId
            Byte lastAvailableRecordRecordToFollowInterruptedRequestIdOctet = bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : (Byte) 0;
            // The Count >= 4 guard is repeated on every flag, so a 3-byte record yields all-false
            // flags and RequestId 0.
            Boolean lastAvailableRecord = bytes.Count >= 4 && (lastAvailableRecordRecordToFollowInterruptedRequestIdOctet & (1 << 0)) != 0;
            Boolean recordToFollow = bytes.Count >= 4 && (lastAvailableRecordRecordToFollowInterruptedRequestIdOctet & (1 << 1)) != 0;
            Boolean interrupted = bytes.Count >= 4 && (lastAvailableRecordRecordToFollowInterruptedRequestIdOctet & (1 << 2)) != 0;
            // Example: octet 0x2B gives LastAvailableRecord and RecordToFollow true, Interrupted
            // false and RequestId (0x2B & 0xf8) >> 3 = 5.
            Byte requestId = bytes.Count < 4 ? (Byte) 0 : (Byte) ((lastAvailableRecordRecordToFollowInterruptedRequestIdOctet & 0xf8) >> 3);


            // Parse boolean octet FirstFrameAfterPowerup, DataVolatile, BootCount
            Byte firstFrameAfterPowerupDataVolatileBootCountOctet = bytes.Count >= 5 ? bytes.Array[bytes.Offset + 4] : (Byte) 0;
            Boolean firstFrameAfterPowerup = bytes.Count >= 5 && (firstFrameAfterPowerupDataVolatileBootCountOctet & (1 << 0)) != 0;
            Boolean dataVolatile = bytes.Count >= 5 && (firstFrameAfterPowerupDataVolatileBootCountOctet & (1 << 1)) != 0;
            // Example: octet 0x0D gives FirstFrameAfterPowerup true, DataVolatile false and
            // BootCount (0x0D & 0x7c) >> 2 = 3; bit 7 is ignored.
            Byte bootCount = bytes.Count < 5 ? (Byte) 0 : (Byte) ((firstFrameAfterPowerupDataVolatileBootCountOctet & 0x7c) >> 2);

            // Parse SequenceNumber
            UInt32 sequenceNumber = bytes.Count < 9 ? 0 : bytes.GetUInt32(5, true);

            // Parse Timestamp
            UInt32 timestamp = bytes.Count < 13 ? 0 : bytes.GetUInt32(9, true);

            // Parse NumberOfValidFrames
            UInt16 numberOfValidFrames = bytes.Count < 15 ? (UInt16) 0 : bytes.GetUInt16(13, true);

            // A record declaring frame data needs the full length + 3 bytes, e.g. 35 for length
            // 32. With length 12 or less no frame data is taken and the check is skipped.
            if (length - 12 > 0 && bytes.Count < length + 3)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains fewer bytes than the length field of MmsOwnVoiceDetectionLongPeriodModalityV1 specifies");

            // Frame data always starts at offset 15, right after the frame count, which the length
            // check above guarantees is inside the buffer whenever data is taken.
            var frameBytes = length - 12 <= 0 ? new ArraySegment<Byte>(Array.Empty<Byte>()) : new ArraySegment<Byte>(bytes.Array, bytes.Offset + 15, length - 12);

            // Calculate remaining bytes in the segment -- don't assume the producer can fit multiple commands in a single segment
            remainingBytes = bytes.Count > length + 3
                ? ArraySegmentExtensions.Skip(bytes, length + 3)
                : new ArraySegment<Byte>(Array.Empty<Byte>());

            // FrameBytes is returned as the ArraySegment itself, typed as IReadOnlyList<Byte>, so
            // it indexes into the input array.
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes);
        }

        /// <summary>
        /// The default text includes the frame bytes.
        /// </summary>
        public override String ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// With includeFrames, the frame byte count is followed by each byte as 0xNN. The record's
        /// raw bytes are appended as hex either way.
        /// </summary>
        public String ToString(Boolean includeFrames)
        {
            var sb = new System.Text.StringBuilder("MmsOwnVoiceDetectionLongPeriodModalityV1(");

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
                for (var i = 0; i < FrameBytes.Count; i++)
                    sb.Append(" 0x" + FrameBytes[i].ToString("X2"));
            }
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

		/// <summary>
		/// Returns the trimmed record slice, including the command, length, header and frame bytes.
		/// </summary>
		public IReadOnlyList<Byte> GetBytes()
		{
			return _rawBytes;
		}

		/// <summary>
		/// Static identifier for this record type; FromBytes and ToBytes use the literal 242 rather
		/// than reading this property.
		/// </summary>
		public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.OwnVoiceDetectionLongPeriod;
    }
}
