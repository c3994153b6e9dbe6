using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Record for the long-period input-level stream. It uses the same layout as the motion
    /// streams, but its identifier is checked against CmdId.
    /// </summary>
    internal class MmsInputLevelsLongPeriodModalityV1 : IMmsInputLevelsLongPeriodModalityV1, IMmsBaseModalityV1
    {
        private readonly ArraySegment<byte> _rawBytes; // Bytes for this modality returned from the Piccolo
        public MmsInputLevelsLongPeriodModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var decodedBytes = FromBytes(rawBytes, out remainingBytes);
            // The kept slice stops at the next record when one follows, so each record keeps only
            // its own bytes.
            _rawBytes = remainingBytes.Count > 0 
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) 
                : rawBytes;

            Length = decodedBytes.Length;
            LastAvailableRecord = decodedBytes.LastAvailableRecord;
            RecordToFollow = decodedBytes.RecordToFollow;
            Interrupted = decodedBytes.Interrupted;
            RequestId = decodedBytes.RequestId;
            FirstFrameAfterPowerup = decodedBytes.FirstFrameAfterPowerup;
            DataVolatile = decodedBytes.DataVolatile;
            BootCount = decodedBytes.BootCount;
            SequenceNumber = decodedBytes.SequenceNumber;
            Timestamp = decodedBytes.Timestamp;
            NumberOfValidFrames = decodedBytes.NumberOfValidFrames;
            FrameBytes = decodedBytes.FrameBytes;

            // RequestId and BootCount are each carried in 5 bits, so values must fall between 0
            // and 31.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, nameof(RequestId), (byte)0, (byte)31);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), (byte)0, (byte)31);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, nameof(SequenceNumber), 0u, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, nameof(Timestamp), 0u, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, nameof(NumberOfValidFrames), (ushort)0, (ushort)0xFFFF);
        }
        public UInt16 Length { get; } // [Mandatory] Length in bytes of the modality record.  
        public Boolean LastAvailableRecord { get; } // [Mandatory] Indicate last 
        public Boolean RecordToFollow { get; } // [Mandatory] Indicate that there is a record to follow this one
        public Boolean Interrupted { get; } // [Mandatory] Indicate that the stream is interrupted
        public Byte RequestId { get; } // [Mandatory] This identifier is unique per request made to the Piccolo. This may be used in the
        public Boolean FirstFrameAfterPowerup { get; } // [Mandatory] The unit has powered up, and this frame is the first one saved since power up. Note: due to Queue behaviour, first frame might not be achieved.
        public Boolean DataVolatile { get; } // [Mandatory] This indicates the next request could be stale
        public Byte BootCount { get; } // [Mandatory] 5bits field for the Piccolo to know which power cycle is being logged.  Used for detecting power issues.
        public UInt32 SequenceNumber { get; } // [Mandatory] Sequence number. This is incremented the number of frame recorded in the IMU buffer. Set to 0 at each Piccolo reboot.
        public UInt32 Timestamp { get; } // [Mandatory] Timestamp in RTC seconds at the start of the logging.
        public UInt16 NumberOfValidFrames { get; } // [Mandatory] Number of recorded IMU data frames
        public IReadOnlyList<Byte> FrameBytes { get; } // [Optional] IMU Data acquired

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
            var content = new List<Byte>();

            content.AddRange(((Int32)CmdId).ToBigEndianBytes(1)); // cmdId: ModalityIdentifiers (length:1)
            // Length excludes the 3-byte header. An empty frame list gives 12, and the record is
            // 15 bytes.
            var length = (UInt16)(12 + frameBytes.Count);
            content.AddRange(length.ToBigEndianBytes(2)); // length: UInt16 (length:2)

            var bitPacked = default(Byte);

            if (lastAvailableRecord) 
                bitPacked = (Byte)(bitPacked | 1);
            if (recordToFollow) 
                bitPacked = (Byte)(bitPacked | 1 << 1);
            if (interrupted) 
                bitPacked = (Byte)(bitPacked | 1 << 2);

            // RequestId takes the top five bits above the three flags. For example, requestId 31
            // with no flags gives 0xF8.
            bitPacked = (Byte)(bitPacked | requestId << 3);
            content.Add(bitPacked);

            bitPacked = default(Byte);

            if (firstFrameAfterPowerup) 
                bitPacked = (Byte)(bitPacked | 1);
            if (dataVolatile) 
                bitPacked = (Byte)(bitPacked | 1 << 1);

            // BootCount sits above firstFrameAfterPowerup and dataVolatile. For example, bootCount
            // 1 with both flags set gives 0x07.
            bitPacked = (Byte)(bitPacked | bootCount << 2);
            content.Add(bitPacked);

            content.AddRange(sequenceNumber.ToBigEndianBytes(4)); // sequenceNumber: UInt32 (length:4)
            content.AddRange(timestamp.ToBigEndianBytes(4)); // timestamp: UInt32 (length:4)
            content.AddRange(numberOfValidFrames.ToBigEndianBytes(2)); // numberOfValidFrames: UInt16 (length:2)
            content.AddRange(frameBytes);

            if (content.Count < 3) content.AddRange(new byte[3 - content.Count]); // Pad with minmum required length

            return content;
        }

        /// <summary>
        /// Reads one record. A truncated buffer yields default values for the missing fields, and
        /// only a buffer under 3 bytes or a wrong identifier throws.
        /// </summary>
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
                IReadOnlyList<Byte> FrameBytes)
            FromBytes(ArraySegment<Byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 3) 
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsInputLevelsLongPeriodModalityV1");

            if (bytes.Array[bytes.Offset + 0] != (Byte)CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            var length = ((IReadOnlyList<Byte>)bytes).GetUInt16(1); // UInt16 (2 bytes)

            var lastAvailableRecord = bytes.Count < 4 ? default : (bytes.Array[bytes.Offset + 3] & 1) != 0;
            var recordToFollow = bytes.Count < 4 ? default : (bytes.Array[bytes.Offset + 3] & 1 << 1) != 0;
            var interrupted = bytes.Count < 4 ? default : (bytes.Array[bytes.Offset + 3] & 1 << 2) != 0;
            // The mask and shift recover the 5-bit requestId from bits 3 to 7.
            var requestId = bytes.Count < 4 ? default : (Byte)((bytes.Array[bytes.Offset + 3] & (0b11111 << 3)) >> 3);

            var firstFrameAfterPowerup = bytes.Count < 5 ? default : (bytes.Array[bytes.Offset + 4] & 1) != 0;
            var dataVolatile = bytes.Count < 5 ? default : (bytes.Array[bytes.Offset + 4] & 1 << 1) != 0;
            var bootCount = bytes.Count < 5 ? default : (Byte)((bytes.Array[bytes.Offset + 4] & (0b11111 << 2)) >> 2);

            var sequenceNumber = bytes.Count < 9 ? default : ((IReadOnlyList<Byte>)bytes).GetUInt32(5); // UInt32 (4 bytes)

            var timestamp = bytes.Count < 13 ? default : ((IReadOnlyList<Byte>)bytes).GetUInt32(9); // UInt32 (4 bytes)

            var numberOfValidFrames = bytes.Count < 15 ? default : ((IReadOnlyList<Byte>)bytes).GetUInt16(13); // UInt16 (2 bytes)

            // The frames are referenced in place in the caller's array, up to the end of the segment.
            var frameCount = Math.Min(length - 12, bytes.Count - 15);
            var frameBytes = frameCount <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, frameCount);


            // The remainder begins at length + 3. It is empty when this record reaches the end of
            // the buffer.
            remainingBytes = bytes.Count > length + 3 
                ? bytes.Skip(length + 3) 
                : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes);
        }

        public override string ToString()
        {
            return ToString(includeFrames: true);
        }

        /// <summary>
        /// The includeFrames argument controls only the frame byte listing.
        /// </summary>
        public string ToString(Boolean includeFrames)
        {
            var toString = new StringBuilder($"MmsInputLevelsLongPeriodModalityV1(");
            toString.Append($"Length: {Length}");
            toString.Append($", LastAvailableRecord: {LastAvailableRecord}");
            toString.Append($", RecordToFollow: {RecordToFollow}");
            toString.Append($", Interrupted: {Interrupted}");
            toString.Append($", RequestId: {RequestId}");
            toString.Append($", FirstFrameAfterPowerup: {FirstFrameAfterPowerup}");
            toString.Append($", DataVolatile: {DataVolatile}");
            toString.Append($", BootCount: {BootCount}");
            toString.Append($", SequenceNumber: {SequenceNumber}");
            toString.Append($", Timestamp: {Timestamp}");
            toString.Append($", NumberOfValidFrames: {NumberOfValidFrames}");
            if (includeFrames)
            {
                toString.Append($", FrameBytes: {FrameBytes.Count}");
                for (var i = 0; i < FrameBytes.Count; i++) { toString.Append(" 0x" + FrameBytes[i].ToString("X2")); }
            }
            toString.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            toString.Append(")");
            return toString.ToString();
        }

        /// <summary>
        /// Returns the record's own slice of the response.
        /// </summary>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.InputLevelsLongPeriod;
    }
}
