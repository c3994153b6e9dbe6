using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Noise Reduction Long Period
    /// </summary>
    internal class MmsNoiseReductionLongPeriodModalityV1 : IMmsNoiseReductionLongPeriodModalityV1
    {
        /// <summary>
        /// Creates a new instance of <see cref="MmsNoiseReductionLongPeriodModalityV1"/>
        /// </summary>
        /// <param name="rawBytes">The bytes containing the Modality Measurement Message</param>
        /// <param name="remainingBytes">The bytes remaining after a block of bytes representing this modality is removed</param>
        public MmsNoiseReductionLongPeriodModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // This call will throw an exception if something isn't right before we attempt to decode the fields
            var result = FromBytes(rawBytes, out remainingBytes);
            // When more data follows, keep only this record's own bytes (the 3-byte header plus
            // Length), so GetBytes and ToString exclude the next record. For example, with a
            // 40-byte input and Length 20 the view is the first 23 bytes. Otherwise the whole
            // input segment is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array!, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            // Decode the fields from the result
            Length = result.length;
            // These values come from FromBytes. Fields that lay beyond the end of a short input
            // arrive as false or zero instead of causing a throw.
            LastAvailableRecord = result.lastAvailableRecord;
            RecordToFollow = result.recordToFollow;
            Interrupted = result.interrupted;
            RequestId = result.requestId;
            FirstFrameAfterPowerup = result.firstFrameAfterPowerup;
            DataVolatile = result.dataVolatile;
            BootCount = result.bootCount;
            SequenceNumber = result.sequenceNumber;
            Timestamp = result.timestamp;
            NumberOfValidFrames = result.numberOfValidFrames;
            FrameBytes = result.frameBytes;

            // Sanity check any values that can be range checked to catch bit errors etc.
            RequestId.ThrowIfOutOfBounds(nameof(RequestId), 0, 0x1F);
            // BootCount and RequestId are 5-bit fields on the wire, so 0x1F (31) is the most the
            // layout can carry.
            BootCount.ThrowIfOutOfBounds(nameof(BootCount), 0, 0x1F);
            // The bounds below equal the full range of each property's type.
            SequenceNumber.ThrowIfOutOfBounds(nameof(SequenceNumber), 0, 0xFFFFFFFF);
            Timestamp.ThrowIfOutOfBounds(nameof(Timestamp), 0, 0xFFFFFFFF);
            NumberOfValidFrames.ThrowIfOutOfBounds(nameof(NumberOfValidFrames), 0, 0xFFFF);
        }

        /// <summary>
        /// Length available in modality measurement message. It corresponds to the Modality measurement data block size.
        /// </summary>
        public ushort Length { get; }
        /// <summary>
        /// Last Available Record Flag
        /// </summary>
        public bool LastAvailableRecord { get; }
        /// <summary>
        /// Record To Follow Flag
        /// </summary>
        public bool RecordToFollow { get; }
        /// <summary>
        /// Interrupted Flag
        /// </summary>
        public bool Interrupted { get; }
        /// <summary>
        /// Requested Measurement ID
        /// </summary>
        public byte RequestId { get; }
        /// <summary>
        /// First Measurement Modality Message After Power Up Flag
        /// </summary>
        public bool FirstFrameAfterPowerup { get; }
        /// <summary>
        /// Boolean indicating the absence of relevant suppression configuration data in the node
        /// </summary>
        public bool DataVolatile { get; }
        /// <summary>
        /// Number of boots that have happened before taking the measurement (Boot Count); macDiagnostics(2.3)
        /// </summary>
        public byte BootCount { get; }
        /// <summary>
        /// Cumulative number of measurements (Measurement Sequence Number), Range: 0..0xFFFFFFFF; macDiagnostics(2.31)
        /// </summary>
        public uint SequenceNumber { get; }
        /// <summary>
        /// Time of the measurement (µs) (Measurement Timestamp) Range: 0..0xFFFF_FFFF
        /// This field is measured using <see href="mmInternal://KnowYourTime.md">Node Time</see>, and is accurate to ±10ppm.
        /// </summary>
        public uint Timestamp { get; }
        /// <summary>
        /// Number of valid frames contained in the modality (Frame Count); modalityFrameCount()
        /// </summary>
        public ushort NumberOfValidFrames { get; }
        /// <summary>
        /// <para>Modality frame block, contains measurement frames and corresponds to modalityFrame()</para>
        /// <para>The possible frames for this modality are:</para>
        /// <para>
        ///     <see cref="MmsNoiseReductionLongPeriodV1EnvironmentalNoiseReductionFrame">Environmental Noise Reduction</see>
        /// </para>
        /// </summary>
        public IReadOnlyList<byte> FrameBytes { get; }

        /// <summary>
        /// Method to encode the fields of the modality as a byte array
        /// </summary>
        /// <param name="lastAvailableRecord">Last Available Record Flag</param>
        /// <param name="recordToFollow">Record To Follow Flag</param>
        /// <param name="interrupted">Interrupted Flag</param>
        /// <param name="requestId">Requested Measurement ID</param>
        /// <param name="firstFrameAfterPowerup">First Measurement Modality Message After Power Up Flag</param>
        /// <param name="dataVolatile">Boolean indicating the absence of relevant suppression configuration data in the node</param>
        /// <param name="bootCount">Number of boots that have happened before taking the measurement (Boot Count); macDiagnostics(2.3)</param>
        /// <param name="sequenceNumber">Cumulative number of measurements (Measurement Sequence Number), Range: 0..0xFFFFFFFF; macDiagnostics(2.31)</param>
        /// <param name="timestamp">Time of the measurement (µs) (Measurement Timestamp) Range: 0..0xFFFF_FFFF</param>
        /// <param name="numberOfValidFrames">Number of valid frames contained in the modality (Frame Count); modalityFrameCount()</param>
        /// <param name="frameBytes">Modality frame block, contains measurement frames and corresponds to modalityFrame()</param>
        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)
        {
            // Fields are appended in wire order. That order must match the offsets FromBytes
            // reads: 0, 1, 3, 4, 5, 9, 13, 15.
            var bytes = new List<byte>();

            // Command ID, CmdId(8)
            bytes.AddRange(((int)CmdId).ToBigEndianBytes(1));

            // Length, Length(16)
            // Calculate the length from the fixed fields, and the modality frame data
            var length = (ushort)(12 + frameBytes.Count);
            // Length counts everything after the 3-byte CmdId and Length header: two flag bytes, 4
            // sequence, 4 timestamp, 2 frame count, then the frames. For example, 5 frame bytes
            // give Length 17 and a 20-byte record.
            bytes.AddRange(length.ToBigEndianBytes(2));

            // LastAvailableRecord, bool(1)
            // RecordToFollow, bool(1)
            // Interrupted, bool(1)
            // RequestID, UInt5(5)
            byte octet = 0;
            // The first flag byte holds the record flags in bits 0 to 2 and RequestId in bits 3 to
            // 7.
            if (lastAvailableRecord) octet |= 0x01;
            if (recordToFollow) octet |= 0x02;
            if (interrupted) octet |= 0x04;
            // A requestId of 0 to 31 occupies the top five bits. For example, 21 << 3 gives 0xA8.
            octet |= (byte)(requestId << 3);
            bytes.Add(octet);

            // FirstFrameAfterPowerup, bool(1)
            // DataVolatile, bool(1)
            // BootCount, UInt5(5)
            // Reserved, bool(1)
            octet = 0;
            // The second flag byte holds the power-up and volatile flags in bits 0 and 1, and
            // BootCount in bits 2 to 6. Reserved bit 7 stays zero.
            if (firstFrameAfterPowerup) octet |= 0x01;
            if (dataVolatile) octet |= 0x02;
            // For example, a bootCount of 21 << 2 gives 0x54. The mask 0x7C in FromBytes recovers
            // it.
            octet |= (byte)(bootCount << 2);
            bytes.Add(octet);

            // SequenceNumber, UInt32(32)
            bytes.AddRange(sequenceNumber.ToBigEndianBytes(4));

            // Timestamp, UInt32(32)
            bytes.AddRange(timestamp.ToBigEndianBytes(4));

            // NumberOfValidFrames, UInt16(16)
            bytes.AddRange(numberOfValidFrames.ToBigEndianBytes(2));

            // FrameBytes, Modality(varies)
            bytes.AddRange(frameBytes);

            // Ensure a minimum of three bytes; if the underlying data is smaller pad with zeros
            if (bytes.Count < 3) bytes.AddRange(new byte[3 - bytes.Count]);

            // The layout matches FromBytes, so decoding this list yields the same field values.
            return bytes;
        }

        /// <summary>
        /// Method to decode a byte array into the fields of the modality
        /// </summary>
        /// <param name="bytes">The bytes to decode</param>
        /// <param name="remainingBytes">An out parameter to receive the remaining bytes, if any.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException">Thrown if the bytes are too short</exception>
        /// <exception cref="T:PRINOZO.FCP.Protocols.Piccolo.PiccoloProtocolCommandException">Thrown if the commandId is not matched</exception>
        /// <returns>The decoded fields of the modality.</returns>
        public static (ushort length, bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Sanity check that we have at least enough bytes to decode the header before doing anything else
            if (bytes.Count < 3) throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for {nameof(MmsNoiseReductionLongPeriodModalityV1)}");

            // Command ID, CmdId(8)
            if (bytes.Array![bytes.Offset + 0] != (byte)CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            // Length, Length(16)
            var length = bytes.GetUInt16(1, isBigEndian: true);

            // LastAvailableRecord, bool(1)
            // RecordToFollow, bool(1)
            // Interrupted, bool(1)
            // RequestID, UInt5(5)
            bool lastAvailableRecord = (bytes.Count >= 4) && ((bytes.Array![bytes.Offset + 3] & 0x01) != 0);
            // Each flag reads bit 1 or 2 of byte 3 and is false when the input ends before byte 3.
            bool recordToFollow = (bytes.Count >= 4) && ((bytes.Array![bytes.Offset + 3] & 0x02) != 0);
            bool interrupted = (bytes.Count >= 4) && ((bytes.Array![bytes.Offset + 3] & 0x04) != 0);
            // Drop the three flag bits and shift down. For example, 0xAD gives flags 1, 0, 1 and
            // requestId 21.
            var requestId = bytes.Count < 4 ? (byte)0 : (byte)((bytes.Array![bytes.Offset + 3] & 0xF8) >> 3);

            // FirstFrameAfterPowerup, bool(1)
            // DataVolatile, bool(1)
            // BootCount, UInt5(5)
            // Reserved, bool(1)
            bool firstFrameAfterPowerup = (bytes.Count >= 5) && ((bytes.Array![bytes.Offset + 4] & 0x01) != 0);
            // This reads bit 1 of byte 4. Inputs shorter than 5 bytes give false.
            bool dataVolatile = (bytes.Count >= 5) && ((bytes.Array![bytes.Offset + 4] & 0x02) != 0);
            // Bits 2 to 6 of byte 4. For example, 0x55 gives firstFrameAfterPowerup true,
            // dataVolatile false and bootCount 21. Reserved bit 7 is ignored.
            var bootCount = bytes.Count < 5 ? (byte)0 : (byte)((bytes.Array![bytes.Offset + 4] & 0x7C) >> 2);

            // SequenceNumber, UInt32(32)
            var sequenceNumber = bytes.Count < 9 ? (uint)0 : bytes.GetUInt32(5, isBigEndian: true);

            // Timestamp, UInt32(32)
            var timestamp = bytes.Count < 13 ? (uint)0 : bytes.GetUInt32(9, isBigEndian: true);

            // NumberOfValidFrames, UInt16(16)
            var numberOfValidFrames = bytes.Count < 15 ? (ushort)0 : bytes.GetUInt16(13, isBigEndian: true);

            // FrameBytes, Modality(varies)
            var frameCount = Math.Min(length - 12, bytes.Count - 15);
            var frameBytes = frameCount <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array!, bytes.Offset + 15, frameCount);

            // If there are any bytes remaining, then create a view over the remainder of the data
            remainingBytes = bytes.Count > (length + 3) ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;

            // Return the deconstruction of all of the fields
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes);
        }

        /// <summary>
        /// Identifies the Modality
        /// </summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.NoiseReductionLongPeriod;

        /// <inheritdoc/>
        public override string ToString() => ToString(true);

        /// <summary>
        /// Returns a string representation of the message
        /// </summary>
        /// <param name="includeFrames">Pass true to include a decoded list of the frames, pass false to exclude them</param>
        public string ToString(bool includeFrames)
        {
            // The text lists every decoded field in wire order, followed by the hex of this
            // record's own bytes.
            var sb = new StringBuilder(nameof(MmsNoiseReductionLongPeriodModalityV1) + "(");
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
            // Frame bytes are printed only on request, because the block can be long.
            if (includeFrames) {
                sb.Append($", FrameBytes: {FrameBytes.Count}");
                for (int i = 0; i < FrameBytes.Count; i++)
                    sb.Append(" 0x" + FrameBytes[i].ToString("X2"));
            }
            // This is built from _rawBytes, so it shows this record alone even when more data
            // followed it in the input.
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// This is a view over the caller's array, not a copy. Later writes to that array show
        /// through here.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <inheritdoc/>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
