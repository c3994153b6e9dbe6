using System;
using System.Collections.Generic;
using System.Text;
using
PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>NoiseReductionShortPeriod modality data format</summary>
    internal class MmsNoiseReductionShortPeriodModalityV1 : IMmsNoiseReductionShortPeriodModalityV1
    {
        /// <summary>Modality command identifier</summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.NoiseReductionShortPeriod;
        /// <summary>Bytes representing the entire response</summary>
        private readonly ArraySegment<byte> _rawBytes;
        /// <summary>Raw parser</summary>
        /// <param name="rawBytes">Response bytes for the modality</param>
        /// <param name="remainingBytes">Remaining unprocessed bytes in the rawBytes parameter</param>
        public MmsNoiseReductionShortPeriodModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var length, var lastAvailableRecord, var recordToFollow, var interrupted, var requestId, var firstFrameAfterPowerup, var dataVolatile, var bootCount, var sequenceNumber, var timestamp, var numberOfValidFrames, var frameBytes) = FromBytes(rawBytes, out remainingBytes);
            // When bytes follow this message, keep only this message's slice. Example: 20 input
            // bytes with length 14 gives a 17-byte message, and remainingBytes starts 17 bytes
            // past rawBytes.Offset. Otherwise the whole input segment is kept as it is.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array!, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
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
            // RequestId and BootCount are each decoded from a 5-bit field, so 0 to 31 covers every
            // value the parser can produce.
            RequestId.ThrowIfOutOfBounds("RequestId", 0, 31);
            BootCount.ThrowIfOutOfBounds("BootCount", 0, 31);
            SequenceNumber.ThrowIfOutOfBounds("SequenceNumber", 0, uint.MaxValue);
            Timestamp.ThrowIfOutOfBounds("Timestamp", 0, uint.MaxValue);
            NumberOfValidFrames.ThrowIfOutOfBounds("NumberOfValidFrames", 0, ushort.MaxValue);
        }
        /// <summary>Length of the entire modality message</summary>
        public UInt16 Length { get; }
        /// <summary>Time stamp of the last packet in the last available log record</summary>
        public Boolean LastAvailableRecord { get; }
        /// <summary>More log records exist to retrieve once this record is processed</summary>
        public Boolean RecordToFollow { get; }
        /// <summary>Log filtering was aborted in mid-operation</summary>
        public Boolean Interrupted { get; }
        /// <summary>Request ID assigned by the Gateway. Allows match request with asynchronous response</summary>
        public Byte RequestId { get; }
        /// <summary>
        /// Flags the first frame following a power up at the beginning of a recording period when True. All frames in
        /// the recording period following that initial frame have this bit cleared (False)
        /// </summary>
        public Boolean FirstFrameAfterPowerup { get; }
        /// <summary>
        /// Data Volatile: value of ‘False’ indicates that a power cycle of the data logging device has occurred. The
        /// data record log was cleared and will initialize to ‘0’ for all the data values
        /// </summary>
        public Boolean DataVolatile { get; }
        /// <summary>
        /// The sequence number of the current device power cycle. This value rolls over from 31 to 0. Used to
        /// identify individual log files stored on the device
        /// </summary>
        public Byte BootCount { get; }
        /// <summary>Sequence number of the first PPG Frame in the response data</summary>
        public UInt32 SequenceNumber { get; }
        /// <summary>
        /// The timestamp value of the first Frame in the response data, relative to afe sampling start in native timer
        /// units (31.25 us)
        /// </summary>
        public UInt32 Timestamp { get; }
        /// <summary>Number of valid Frames in the response data</summary>
        public UInt16 NumberOfValidFrames { get; }
        /// <summary>Raw frame data</summary>
        public IReadOnlyList<Byte> FrameBytes { get; }
        /// <summary>Converts the given parameters into the bytes representing the modality message</summary>
        /// <param name="lastAvailableRecord">
        /// Time stamp of the last packet in the last available log record
        /// </param>
        /// <param name="recordToFollow">More log records exist to retrieve once this record is processed</param>
        /// <param name="interrupted">Log filtering was aborted in mid-operation</param>
        /// <param name="requestId">Request ID assigned by the Gateway. Allows match request with asynchronous response</param>
        /// <param name="firstFrameAfterPowerup">
        /// Flags the first frame following a power up at the beginning of a recording period when True. All frames in
        /// the recording period following that initial frame have this bit cleared (False)
        /// </param>
        /// <param name="dataVolatile">
        /// Data Volatile: value of ‘False’ indicates that a power cycle of the data logging device has occurred. The
        /// data record log was cleared and will initialize to ‘0’ for all the data values
        /// </param>
        /// <param name="bootCount">
        /// The sequence number of the current device power cycle. This value rolls over from 31 to 0. Used to identify
        /// individual log files stored on the device
        /// </param>
        /// <param name="sequenceNumber">Sequence number of the first PPG Frame in the response data</param>
        /// <param name="timestamp">
        /// The timestamp value of the first Frame in the response data, relative to afe sampling start in native timer
        /// units (31.25 us)
        /// </param>
        /// <param name="numberOfValidFrames">Number of valid Frames in the response data</param>
        /// <param name="frameBytes">Raw frame data</param>
        /// <returns>Array of bytes representing the modality message</returns>
        public static IReadOnlyList<Byte> ToBytes(Boolean lastAvailableRecord, Boolean recordToFollow, Boolean interrupted, Byte requestId, Boolean firstFrameAfterPowerup, Boolean dataVolatile, Byte bootCount, UInt32 sequenceNumber, UInt32 timestamp, UInt16 numberOfValidFrames, IReadOnlyList<Byte> frameBytes)
        {
            // Layout: id (1 byte), length (2 bytes, big-endian), flag byte, flag byte, sequence
            // number (4), timestamp (4), frame count (2), then the frames.
            List<Byte> results = new List<byte>();
            results.AddRange(((Int32)ModalityIdentifiers.NoiseReductionShortPeriod).ToBigEndianBytes(1));
            // The length field counts every byte after the 3-byte id and length header, which is
            // 12 fixed bytes plus the frame bytes. The UInt16 cast wraps if there are more than
            // 65523 frame bytes.
            UInt16 lengthField = (UInt16)(12 + frameBytes.Count);
            results.AddRange(lengthField.ToBigEndianBytes(2));
            Byte packed = 0;
            if (lastAvailableRecord) { packed |= 0x01; }
            if (recordToFollow) { packed |= 0x02; }
            if (interrupted) { packed |= 0x04; }
            // requestId fills bits 3 to 7, so 5 becomes 0x28. Any bits above 31 are lost in the
            // byte cast.
            packed |= (Byte)(requestId << 3);
            results.Add(packed);
            packed = 0;
            if (firstFrameAfterPowerup) { packed |= 0x01; }
            if (dataVolatile) { packed |= 0x02; }
            // bootCount fills bits 2 to 6, and bit 7 stays clear only while bootCount is 31 or
            // less.
            packed |= (Byte)(bootCount << 2);
            results.Add(packed);
            results.AddRange(sequenceNumber.ToBigEndianBytes(4));
            results.AddRange(timestamp.ToBigEndianBytes(4));
            results.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
            results.AddRange(frameBytes);
            if (results.Count < 3) results.AddRange(new Byte[3 - results.Count]);
            return results;
        }
        /// <summary>Converts the given the bytes representing the modality message into their parameter values</summary>
        /// <param name="bytes">Bytes to process into parameter values</param>
        /// <param name="remainingBytes">Remaining unprocessed bytes in the bytes parameter</param>
        public static (UInt16 length, Boolean lastAvailableRecord, Boolean recordToFollow, Boolean interrupted,
            Byte requestId, Boolean firstFrameAfterPowerup, Boolean dataVolatile, Byte bootCount, UInt32 sequenceNumber,
            UInt32 timestamp, UInt16 numberOfValidFrames, IReadOnlyList<Byte> frameBytes) FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            // Only the id and the length field are required. Every later field falls back to false
            // or 0 when its bytes are absent.
            if (bytes.Count < 3) { throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsNoiseReductionShortPeriodModalityV1"); }
            if (bytes.Array![bytes.Offset] != (Int32)ModalityIdentifiers.NoiseReductionShortPeriod)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            var length = bytes.GetUInt16(1, true);
            // The input is checked against the length field only when length is greater than 12. A
            // shorter declared length skips this check, and the fixed fields are read only as far
            // as the input reaches.
            if (length > 12 && length + 3 > bytes.Count) { throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains fewer bytes than the length field for MmsNoiseReductionShortPeriodModalityV1"); }
            var lastAvailableRecord = bytes.Count >= 4 && (bytes.Array![bytes.Offset + 3] & 0x01) != 0;
            var recordToFollow = bytes.Count >= 4 && (bytes.Array![bytes.Offset + 3] & 0x02) != 0;
            var interrupted = bytes.Count >= 4 && (bytes.Array![bytes.Offset + 3] & 0x04) != 0;
            // The top five bits of byte 3 hold the request id, below the three flag bits.
            var requestId = bytes.Count < 4 ? (Byte)0 : (Byte)((bytes.Array![bytes.Offset + 3] & 0xF8) >> 3);
            var firstFrameAfterPowerup = bytes.Count >= 5 && (bytes.Array![bytes.Offset + 4] & 0x01) != 0;
            var dataVolatile = bytes.Count >= 5 && (bytes.Array![bytes.Offset + 4] & 0x02) != 0;
            // Mask 0x7C takes bits 2 to 6, so bit 7 of byte 4 is ignored.
            var bootCount = bytes.Count < 5 ? (Byte)0 : (Byte)((bytes.Array![bytes.Offset + 4] & 0x7C) >> 2);
            var sequenceNumber = bytes.Count < 9 ? 0U : bytes.GetUInt32(5, true);
            var timestamp = bytes.Count < 13 ? 0U : bytes.GetUInt32(9, true);
            var numberOfValidFrames = bytes.Count < 15 ? (UInt16)0 : bytes.GetUInt16(13, true);
            // The frames start at offset 15 and run length minus 12 bytes, so length 20 gives 8
            // frame bytes. The segment shares the input array and does not copy it.
            var frameCount = Math.Min(length - 12, bytes.Count - 15);
            ArraySegment<Byte> frameBytes = frameCount <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<Byte>(bytes.Array!, bytes.Offset + 15, frameCount);
            // The next message begins length + 3 bytes in. Nothing remains when the input ends
            // exactly there.
            remainingBytes = bytes.Count > (length + 3) ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes);
        }
        /// <summary>Format instance as a string, including frame data</summary>
        public override string ToString()
        {
           return ToString(true);
        }
        /// <summary>Format instance as a string</summary>
        /// <param name="includeFrames">Include full frame data in output</param>
        public string ToString(Boolean includeFrames)
        {
            var results = new StringBuilder("MmsNoiseReductionShortPeriodModalityV1(");
            results.Append($"Length: {Length}");
            results.Append($", LastAvailableRecord: {LastAvailableRecord}");
            results.Append($", RecordToFollow: {RecordToFollow}");
            results.Append($", Interrupted: {Interrupted}");
            results.Append($", RequestId: {RequestId}");
            results.Append($", FirstFrameAfterPowerup: {FirstFrameAfterPowerup}");
            results.Append($", DataVolatile: {DataVolatile}");
            results.Append($", BootCount: {BootCount}");
            results.Append($", SequenceNumber: {SequenceNumber}");
            results.Append($", Timestamp: {Timestamp}");
            results.Append($", NumberOfValidFrames: {NumberOfValidFrames}");
            if (includeFrames)
            {
                // The frame byte count is printed first, then each byte as two hex digits.
                results.Append($", FrameBytes: {FrameBytes.Count}");
                for (int i0 = 0; i0 < FrameBytes.Count; ++i0) { results.Append(" 0x" + FrameBytes[i0].ToString("X2")); }
            }
            // Shows exactly the bytes this instance was parsed from, not any trailing data.
            results.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            results.Append(")");
            return results.ToString();
        }
        /// <summary>Raw byte representation of this response</summary>
        public IReadOnlyList<Byte> GetBytes()
        {
            // Returns the segment over the caller's array, so later changes to that array show
            // through here.
            return _rawBytes;
        }
    }
}
