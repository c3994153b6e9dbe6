using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

// ReSharper disable All - Don't Recompile Me

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Parses and builds one sleep record. The header matches the temperature record but uses id
    /// 14, and each frame is 1 byte.
    /// </summary>
    internal class MmsSleepMonitorModalityV1 : IMmsSleepMonitorModalityV1, IMmsBaseModalityV1
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Creates a new <see cref="MmsSleepMonitorModalityV1"/> instance and validates the values
        /// </summary>
        /// <param name="rawBytes">The raw command bytes that this command was extracted from. This should include the full modality command and not just the subset</param>
        /// <param name="remainingBytes">Any bytes remaining in the raw bytes after this command has been parsed.</param>
        public MmsSleepMonitorModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // Parsing runs first because the end of this record is only known once the Length
            // field has been read.
            var temp = FromBytes(rawBytes, out remainingBytes);
            // When another record follows, the stored slice stops where the remaining bytes begin,
            // so GetBytes returns only this record.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
            Length = temp.length;
            LastAvailableRecord = temp.lastAvailableRecord;
            RecordToFollow = temp.recordToFollow;
            Interrupted = temp.interrupted;
            RequestId = temp.requestId;
            FirstFrameAfterPowerup = temp.firstFrameAfterPowerup;
            DataVolatile = temp.dataVolatile;
            BootCount = temp.bootCount;
            SequenceNumber = temp.sequenceNumber;
            Timestamp = temp.timestamp;
            NumberOfValidFrames = temp.numberOfValidFrames;
            Frame = temp.frame;
            // RequestId and BootCount are 5-bit fields, so 0x1F is the largest value they can
            // hold.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, $"{nameof(RequestId)}", 0x00, 0x1F);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, $"{nameof(BootCount)}", 0x00, 0x1F);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, $"{nameof(SequenceNumber)}", 0x00000000, 0xFFFFFFFF);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, $"{nameof(Timestamp)}", 0x00000000, 0xFFFFFFFF);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, $"{nameof(NumberOfValidFrames)}", 0x0000, 0xFFFF);
        }

        /// <summary>
        /// Gets the length of this command in bytes.
        /// Length = Minimum Length (12 bytes) + Frame.Count * 1
        /// </summary>
        public UInt16 Length { get; }

        /// <summary>
        /// Gets the LastAvailableRecord
        /// </summary>
        public bool LastAvailableRecord { get; }

        /// <summary>
        /// Gets the RecordToFollow
        /// </summary>
        public bool RecordToFollow { get; }

        /// <summary>
        /// Gets the Interrupted
        /// </summary>
        public bool Interrupted { get; }

        /// <summary>
        /// Gets the RequestId
        /// </summary>
        public byte RequestId { get; }

        /// <summary>
        /// Gets the FirstFrameAfterPowerup
        /// </summary>
        public bool FirstFrameAfterPowerup { get; }

        /// <summary>
        /// Gets the DataVolatile
        /// </summary>
        public bool DataVolatile { get; }

        /// <summary>
        /// Gets the BootCount
        /// </summary>
        public byte BootCount { get; }

        /// <summary>
        /// Gets the SequenceNumber
        /// </summary>
        public uint SequenceNumber { get; }

        /// <summary>
        /// Gets the Timestamp
        /// </summary>
        public uint Timestamp { get; }

        /// <summary>
        /// Gets the NumberOfValidFrames
        /// </summary>
        public UInt16 NumberOfValidFrames { get; }

        /// <summary>
        /// Gets the Frame
        /// </summary>
        public IReadOnlyList<IMmsSleepMonitorModalityV1Frame> Frame { get; }

        /// <summary>
        /// Gets the command identifier of this modality
        /// </summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.SleepMonitor;

        /// <summary>
        /// Returns the bytes from the current object
        /// </summary>
        /// <param name="lastAvailableRecord">The lastAvailableRecord value</param>
        /// <param name="recordToFollow">The recordToFollow value</param>
        /// <param name="interrupted">The interrupted value</param>
        /// <param name="requestId">The requestId value</param>
        /// <param name="firstFrameAfterPowerup">The firstFrameAfterPowerup value</param>
        /// <param name="dataVolatile">The dataVolatile value</param>
        /// <param name="bootCount">The bootCount value</param>
        /// <param name="sequenceNumber">The sequenceNumber value</param>
        /// <param name="timestamp">The timestamp value</param>
        /// <param name="numberOfValidFrames">The numberOfValidFrames value</param>
        /// <param name="frame">The frame value</param>
        /// <returns>A byte array containing the serialized values</returns>
        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<IMmsSleepMonitorModalityV1Frame> frame)
        {
            var bytes = new List<byte>();
            bytes.AddRange(14.ToBigEndianBytes(1));
            // Length counts the 12 header bytes plus 1 byte per frame. For example, 5 frames give
            // Length 17 and 20 bytes in total.
            var length = (ushort) (12 + frame.Count * 1);
            bytes.AddRange(length.ToBigEndianBytes(2));
            byte flags = 0x00;
            if (lastAvailableRecord) flags |= 0x01;
            if (recordToFollow) flags |= 0x02;
            if (interrupted) flags |= 0x04;
            // requestId occupies bits 3 to 7, so only values 0 to 31 fit.
            flags |= (byte) (requestId << 3);
            bytes.Add(flags);
            flags = 0x00;
            if (firstFrameAfterPowerup) flags |= 0x01;
            if (dataVolatile) flags |= 0x02;
            // bootCount occupies bits 2 to 6, so only values 0 to 31 fit.
            flags |= (byte) (bootCount << 2);
            bytes.Add(flags);
            bytes.AddRange(sequenceNumber.ToBigEndianBytes(4));
            bytes.AddRange(timestamp.ToBigEndianBytes(4));
            bytes.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
            foreach (var item in frame)
            {
                bytes.AddRange(MmsSleepMonitorModalityV1Frame.ToBytes(item.SleepPosture, item.SleepStage));
            }
            if (bytes.Count < 3)
                bytes.AddRange(new byte[3 - bytes.Count]);
            return bytes;
        }

        /// <summary>
        /// Creates a new <see cref="MmsSleepMonitorModalityV1"/> from the provided data
        /// </summary>
        /// <param name="bytes">The data to extract from. It is expected the data contains a single <see cref="MmsSleepMonitorModalityV1"/> instance</param>
        /// <param name="remainingBytes">Any bytes remaining in the buffer after processing</param>
        /// <returns>The values extracted from the incoming data</returns>
        public static (ushort length, bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<IMmsSleepMonitorModalityV1Frame> frame) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Only the id and Length must be present. Any header field past the end of the data
            // reads as 0 or false.
            if (bytes.Count < 3)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsSleepMonitorModalityV1");
            if (bytes.Array[bytes.Offset] != 14)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            ushort length = ((IReadOnlyList<byte>) bytes).GetUInt16(1, true);
            bool lastAvailableRecord = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0x01) != 0;
            bool recordToFollow = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0x02) != 0;
            bool interrupted = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0x04) != 0;
            // Bits 3 to 7 of byte 3 form the request id. For example, 0x2B gives 5.
            byte requestId = bytes.Count < 4 ? (byte) 0 : (byte) ((bytes.Array[bytes.Offset + 3] & ~0x07) >> 3);
            bool firstFrameAfterPowerup = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 0x01) != 0;
            bool dataVolatile = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 0x02) != 0;
            // Mask 0x7C keeps bits 2 to 6. Bit 7 is ignored.
            byte bootCount = bytes.Count < 5 ? (byte) 0 : (byte) ((bytes.Array[bytes.Offset + 4] & 0x7C) >> 2);
            uint sequenceNumber = bytes.Count < 5 + 4 ? 0x00000000 : ((IReadOnlyList<byte>) bytes).GetUInt32(5, true);
            uint timestamp = bytes.Count < 5 + 4 + 4 ? 0x00000000 : ((IReadOnlyList<byte>) bytes).GetUInt32(5 + 4, true);
            ushort numberOfValidFrames = bytes.Count < 5 + 4 + 4 + 2 ? (ushort) 0 : ((IReadOnlyList<byte>) bytes).GetUInt16(5 + 4 + 4, true);
            if (length > 12 && bytes.Count < length + 3)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains fewer bytes than the Length field of MmsSleepMonitorModalityV1 declares");
            // Frames begin at offset 15. Length, not NumberOfValidFrames, decides how many are
            // read.
            IMmsSleepMonitorModalityV1Frame[] frame = MmsSleepMonitorModalityV1Frame.ArrayFromBytes(length - 12 <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 3 + 12, length - 12));
            // The next record starts at Length + 3 bytes from this record's start.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, bootCount, sequenceNumber, timestamp, numberOfValidFrames, frame);
        }

        /// <summary>
        /// Gets a formatted string of this instance
        /// </summary>
        /// <returns>A formatted string</returns>
        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// Gets a formatted string of this instance
        /// </summary>
        /// <param name="includeFrames">True to include the individual frame contents, False to exclude the contents</param>
        /// <returns>A formatted string</returns>
        public string ToString(bool includeFrames)
        {
            var builder = new StringBuilder("MmsSleepMonitorModalityV1(");
            builder.Append($"Length: {Length}");
            builder.Append($", {nameof(LastAvailableRecord)}: {LastAvailableRecord}");
            builder.Append($", {nameof(RecordToFollow)}: {RecordToFollow}");
            builder.Append($", {nameof(Interrupted)}: {Interrupted}");
            builder.Append($", {nameof(RequestId)}: {RequestId}");
            builder.Append($", {nameof(FirstFrameAfterPowerup)}: {FirstFrameAfterPowerup}");
            builder.Append($", {nameof(DataVolatile)}: {DataVolatile}");
            builder.Append($", {nameof(BootCount)}: {BootCount}");
            builder.Append($", {nameof(SequenceNumber)}: {SequenceNumber}");
            builder.Append($", {nameof(Timestamp)}: {Timestamp}");
            builder.Append($", {nameof(NumberOfValidFrames)}: {NumberOfValidFrames}");
            if (includeFrames)
            {
                builder.AppendLine($", {nameof(Frame)}: {Frame.Count}");
                for (var i = 0; i < Frame.Count; i++)
                {
                    builder.Append($"[{i}]: ");
                    builder.AppendLine(Frame[i].ToString());
                }
            }
            builder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            builder.Append(")");
            return builder.ToString();
        }

        /// <summary>
        /// Gets the bytes from this command
        /// </summary>
        /// <returns>A serialized list of bytes from the current command that can be used to rebuild it</returns>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }

    /// <summary>
    /// One 1-byte frame: posture in the low nibble and stage in the high nibble.
    /// </summary>
    internal class MmsSleepMonitorModalityV1Frame : IMmsSleepMonitorModalityV1Frame
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Creates a new <see cref="MmsSleepMonitorModalityV1Frame"/> instance and validates the values
        /// </summary>
        /// <param name="rawBytes">The raw bytes that this frame was extracted from.</param>
        public MmsSleepMonitorModalityV1Frame(ArraySegment<byte> rawBytes)
        {
            var temp = FromBytes(rawBytes);
            // The segment references the parent buffer and is not copied.
            _rawBytes = rawBytes;
            SleepPosture = temp.sleepPosture;
            SleepStage = temp.sleepStage;
        }

        /// <summary>
        /// Gets the SleepPosture
        /// </summary>
        public SleepPostures SleepPosture { get; }

        /// <summary>
        /// Gets the SleepStage
        /// </summary>
        public SleepStages SleepStage { get; }

        /// <summary>
        /// Returns the bytes from the current object
        /// </summary>
        /// <param name="sleepPosture">The sleepPosture value</param>
        /// <param name="sleepStage">The sleepStage value</param>
        /// <returns>A byte array containing the serialized values</returns>
        public static IReadOnlyList<byte> ToBytes(SleepPostures sleepPosture, SleepStages sleepStage)
        {
            var bytes = new List<byte>();
            byte flags = 0x00;
            // Posture and stage must each fit in 4 bits (0 to 15). Larger values spill into the
            // other nibble or are lost in the byte cast.
            flags |= (byte) (sleepPosture);
            flags |= (byte) ((int) sleepStage << 4);
            bytes.Add(flags);
            if (bytes.Count < 1)
                bytes.AddRange(new byte[1 - bytes.Count]);
            return bytes;
        }

        /// <summary>
        /// Creates a new <see cref="MmsSleepMonitorModalityV1Frame"/> from the provided data
        /// </summary>
        /// <param name="bytes">The data to extract from.</param>
        /// <returns>The values extracted from the incoming data</returns>
        public static (SleepPostures sleepPosture, SleepStages sleepStage) FromBytes(ArraySegment<byte> bytes)
        {
            // Each nibble is cast straight to its enum. Values with no named member are kept as
            // raw numbers, and nothing checks them.
            byte sleepPosture = (byte) (bytes.Array[bytes.Offset] & 0x0F);
            // Clearing the low nibble and shifting right by 4 gives the stage. For example, 0x32
            // gives stage 3 and posture 2.
            SleepStages sleepStage = (SleepStages) ((bytes.Array[bytes.Offset] & ~0x0F) >> 4);
            return ((SleepPostures)sleepPosture, sleepStage);
        }

        /// <summary>
        /// Converts bytes to an array of frame values
        /// </summary>
        /// <param name="bytes">The data to parse</param>
        /// <returns>An array of frame values</returns>
        public static IMmsSleepMonitorModalityV1Frame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // Each byte is one frame, so the frame count equals the byte count. An empty segment
            // gives an empty array.
            var frame = new MmsSleepMonitorModalityV1Frame[bytes.Count / 1];
            int count = 0;
            for (var offset = 0; offset < bytes.Count; offset += 1)
            {
                if (bytes.Count - offset < 1) break;
                frame[count++] = new MmsSleepMonitorModalityV1Frame(new ArraySegment<byte>(bytes.Array, bytes.Offset + offset, 1));
            }
            return frame;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified object  is equal to the current object; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is MmsSleepMonitorModalityV1Frame other)) return false;
            return SleepPosture.Equals(other.SleepPosture)
               && SleepStage.Equals(other.SleepStage)
               ;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                // Both fields share the multiplier, so swapping posture and stage values gives the
                // same hash.
                hashCode ^= SleepPosture.GetHashCode() * 397;
                hashCode ^= SleepStage.GetHashCode() * 397;
                return hashCode;
            }
        }

        /// <summary>
        /// Gets a formatted string of this instance
        /// </summary>
        /// <returns>A formatted string</returns>
        public override string ToString()
        {
            var builder = new StringBuilder("MmsSleepMonitorModalityV1Frame(");
            builder.Append($"{nameof(SleepPosture)}: {SleepPosture}");
            builder.Append($", {nameof(SleepStage)}: {SleepStage}");
            builder.Append(")");
            return builder.ToString();
        }

        /// <summary>
        /// Gets the bytes from this command
        /// </summary>
        /// <returns>A serialized list of bytes from the current command that can be used to rebuild it</returns>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
