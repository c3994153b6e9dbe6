/*
 * Parses and builds a variable-length on-demand temperature record. The record is a command byte
 * that must be 8, a big-endian 16-bit length, two packed flag/counter octets, a 32-bit sequence
 * number, a 32-bit timestamp and a 16-bit frame count, followed by 7-byte temperature frames. The
 * length counts every byte after the first three, so a record spans length + 3 bytes. The
 * constructor calls FromBytes, which decodes the header and hands the frame area to
 * MmsOnDemandTemperatureModalityV1Frame.ArrayFromBytes. FromBytes also returns, through
 * remainingBytes, any bytes that follow the record, so a caller can parse the next one from the
 * same buffer. ToBytes writes the same layout back.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

#pragma warning disable 1591

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class MmsOnDemandTemperatureModalityV1: IMmsOnDemandTemperatureModalityV1
    {
		/// <summary>
		/// Holds only this record's bytes (length + 3 from the start) when more data followed;
		/// otherwise it holds the whole input segment.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;

        public MmsOnDemandTemperatureModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // FromBytes runs first, so a short buffer, a wrong command byte or a truncated frame
            // area throws before any property is set.
            var parsedResult = FromBytes(rawBytes, out remainingBytes);

            // remainingBytes.Offset − rawBytes.Offset is the record's size: e.g. input at offset
            // 100 with length 26 leaves the remainder at offset 129, so _rawBytes spans 29 bytes.
            // When nothing follows, remainingBytes is a new segment over an empty array with
            // Offset 0, which is why that case keeps rawBytes instead of subtracting offsets.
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
            Frame = parsedResult.Frame;

            // The 5-bit masks in FromBytes keep RequestId and BootCount within 0..31 for decoded
            // input.
            RequestId.ThrowIfOutOfBounds(nameof(RequestId), 0, 31);
            BootCount.ThrowIfOutOfBounds(nameof(BootCount), 0, 31);
            SequenceNumber.ThrowIfOutOfBounds(nameof(SequenceNumber), 0, uint.MaxValue);
            Timestamp.ThrowIfOutOfBounds(nameof(Timestamp), 0, uint.MaxValue);
            NumberOfValidFrames.ThrowIfOutOfBounds(nameof(NumberOfValidFrames), 0, ushort.MaxValue);

        }

        /// <summary>
        /// The length field exactly as read from the buffer; it is not recomputed from Frame.
        /// </summary>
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
        /// Decoded frames, one per whole 7-byte block of the frame area. Their count follows from
        /// the length field, not from NumberOfValidFrames.
        /// </summary>
        public IReadOnlyList<IMmsOnDemandTemperatureModalityV1Frame> Frame { get; }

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
            IReadOnlyList<IMmsOnDemandTemperatureModalityV1Frame> frame)
        {
            var buffer = new List<Byte>();

            // Serialize CmdId
            buffer.AddRange(8.ToBigEndianBytes(1));

            // Serialize Length
            UInt16 length = (UInt16) (12 + (frame.Count * 7));
            // The 12 covers the fixed fields after the length itself: two packed octets, a 4-byte
            // sequence number, a 4-byte timestamp and a 2-byte frame count. Each frame adds 7, so
            // e.g. 2 frames give 26 and the whole record is 29 bytes including command and length.
            buffer.AddRange(length.ToBigEndianBytes(2));

            // Serialize boolean octet LastAvailableRecord, RecordToFollow, Interrupted, RequestId
            Byte lastAvailableRecordRecordToFollowInterruptedRequestIdOctet = 0x00;
            // Bits 0–2 carry the three flags and bits 3–7 the request id; e.g. lastAvailableRecord
            // and recordToFollow with requestId 5 give 0x2B.
            if (lastAvailableRecord) lastAvailableRecordRecordToFollowInterruptedRequestIdOctet |= 1 << 0;
            if (recordToFollow) lastAvailableRecordRecordToFollowInterruptedRequestIdOctet |= 1 << 1;
            if (interrupted) lastAvailableRecordRecordToFollowInterruptedRequestIdOctet |= 1 << 2;
            // The Byte cast keeps only the low 8 bits of the shifted value, so only the low 5 bits
            // of requestId reach the octet.
            lastAvailableRecordRecordToFollowInterruptedRequestIdOctet |= (Byte) (requestId << 3);
            buffer.Add(lastAvailableRecordRecordToFollowInterruptedRequestIdOctet);

            // Serialize boolean octet FirstFrameAfterPowerup, DataVolatile, BootCount
            Byte firstFrameAfterPowerupDataVolatileBootCountOctet = 0x00;
            // Bits 0–1 carry the two flags and bits 2–6 the boot count; e.g.
            // firstFrameAfterPowerup with bootCount 3 gives 0x0D. FromBytes reads the boot count
            // back through mask 0x7c, so only 0..31 round-trips.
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

            // Serialize Frame
            foreach (var frameItem in frame)
            {
                // Frames are serialised in list order. numberOfValidFrames is written as given and
                // is not compared with frame.Count.
                buffer.AddRange(MmsOnDemandTemperatureModalityV1Frame.ToBytes(
                    frameItem.InnerTemperature,
                    frameItem.Frame1OuterTemperature,
                    frameItem.Frame1CoreTemperature,
                    frameItem.OutOfRange,
                    frameItem.InnerTemperatureInvalid,
                    frameItem.OuterTemperatureInvalid));
            }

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
            IReadOnlyList<IMmsOnDemandTemperatureModalityV1Frame> Frame
        ) FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            // Three bytes (command plus length) is the minimum. Every later header field is read
            // only if the buffer reaches it, and otherwise defaults to zero or false.
            if (bytes.Count < 3)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsOnDemandTemperatureModalityV1");

            // Parse and validate CmdId
            if (bytes.Array[bytes.Offset] != 8)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            // Parse Length
            UInt16 length = bytes.GetUInt16(1, true);

            // Parse boolean octet LastAvailableRecord, RecordToFollow, Interrupted, RequestId
            Byte lastAvailableRecordRecordToFollowInterruptedRequestIdOctet = bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : (Byte) 0;
            // The Count >= 4 guard is repeated on each flag, so a 3-byte record decodes with all
            // three flags false and RequestId 0.
            Boolean lastAvailableRecord = bytes.Count >= 4 && (lastAvailableRecordRecordToFollowInterruptedRequestIdOctet & (1 << 0)) != 0;
            Boolean recordToFollow = bytes.Count >= 4 && (lastAvailableRecordRecordToFollowInterruptedRequestIdOctet & (1 << 1)) != 0;
            Boolean interrupted = bytes.Count >= 4 && (lastAvailableRecordRecordToFollowInterruptedRequestIdOctet & (1 << 2)) != 0;
            // Example: octet 0x2B gives LastAvailableRecord true, RecordToFollow true, Interrupted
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

            // Only a record that claims frame data must be complete: with a length above 12 the
            // buffer needs length + 3 bytes, e.g. 29 for length 26. A length of 12 or less skips
            // the check and yields no frames, and header fields beyond the buffer stay zero.
            if (length - 12 > 0 && bytes.Count < length + 3)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains fewer bytes than the length field of MmsOnDemandTemperatureModalityV1 specifies");

            // Parse Frame
            var frame = MmsOnDemandTemperatureModalityV1Frame.ArrayFromBytes(length - 12 <= 0 ? new ArraySegment<Byte>(Array.Empty<Byte>()) : new ArraySegment<Byte>(bytes.Array, bytes.Offset + 15, length - 12));

            // Calculate remaining bytes in the segment -- don't assume the producer can fit multiple commands in a single segment
            remainingBytes = bytes.Count > length + 3
                ? ArraySegmentExtensions.Skip(bytes, length + 3)
                : new ArraySegment<Byte>(Array.Empty<Byte>());

            // The returned Length is the raw field. remainingBytes starts right after the first
            // length + 3 bytes when the buffer is longer, and is empty otherwise.
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, bootCount, sequenceNumber, timestamp, numberOfValidFrames, frame);
        }

        /// <summary>
        /// The default text includes every frame.
        /// </summary>
        public override String ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// With includeFrames, the frame count and each frame's own ToString appear one per line.
        /// The record's raw bytes are appended as hex either way.
        /// </summary>
        public String ToString(Boolean includeFrames)
        {
            var sb = new System.Text.StringBuilder("MmsOnDemandTemperatureModalityV1(");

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
                sb.AppendLine($", Frame: {Frame.Count}");
                for (var i = 0; i < Frame.Count; i++)
                {
                    sb.Append($"[{i}]: ");
                    sb.AppendLine(Frame[i].ToString());
                }
            }
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

		/// <summary>
		/// Returns this record's slice as trimmed in the constructor, not a fresh serialisation.
		/// </summary>
		public IReadOnlyList<Byte> GetBytes()
		{
			return _rawBytes;
		}

		/// <summary>
		/// Static identifier for this record type; FromBytes and ToBytes use the literal 8 rather
		/// than reading this property.
		/// </summary>
		public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.OnDemandTemperature;
    }
}
