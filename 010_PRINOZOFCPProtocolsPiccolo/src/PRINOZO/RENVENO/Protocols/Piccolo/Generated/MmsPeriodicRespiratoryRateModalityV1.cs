using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

// ReSharper disable once CheckNamespace
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    // configuration-no: v1.3.2
    // StatusMessage: PeriodicRespiratoryRateModality 
    internal class MmsPeriodicRespiratoryRateModalityV1 : IMmsPeriodicRespiratoryRateModalityV1, IMmsBaseModalityV1
    {
        private readonly ArraySegment<byte> _rawBytes;

        // Message length in bytes
        public ushort Length { get; }

        // Set to 1 when the last frame in the message is the last available record in the buffer
        public bool LastAvailableRecord { get; }

        // Set to 1 indicates at least one more record follows this message in the spot check data buffer
        public bool RecordToFollow { get; }

        // Set to 1 indicates interrupted test
        public bool Interrupted { get; }

        // Request identification number, if invalid set to 0x1F
        public byte RequestId { get; }

        // Set to 1 indicates this is the first record in the buffer after device power up
        public bool FirstFrameAfterPowerup { get; }

        // Set to 1 indicates the data in this message may have been altered since the requested action occurred.
        public bool DataVolatile { get; }

        // Device boot counter; incremented by one every time the device starts executing the main application code when transitioning from charging to discharging state, e.g. rolls over after reaching 31
        public byte BootCount { get; }

        // Unique and monotonically increasing sequence number generated for every record written to the spot check data buffer.
        public uint SequenceNumber { get; }

        // Count of 125µs intervals since boot for the start of the first frame in the message
        public uint Timestamp { get; }

        // Indicates the number of valid frames in the message
        public ushort NumberOfValidFrames { get; }

        // RRt - Frame
        public IReadOnlyList<IMmsPeriodicRespiratoryRateModalityV1Frame> Frame { get; }

        /// <summary>
        /// Parses one record from the front of rawBytes and hands back whatever follows it, so
        /// several records packed into one buffer can be read by calling this in a loop on
        /// remainingBytes.
        /// </summary>
        public MmsPeriodicRespiratoryRateModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var data = FromBytes(rawBytes, out remainingBytes);
            // When more records follow, keep only this record's own bytes so that GetBytes and
            // ToString show just this record; otherwise the whole input segment is kept as given.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;

            Length = data.Length;
            LastAvailableRecord = data.LastAvailableRecord;
            RecordToFollow = data.RecordToFollow;
            Interrupted = data.Interrupted;
            RequestId = data.RequestId;
            FirstFrameAfterPowerup = data.FirstFrameAfterPowerup;
            DataVolatile = data.DataVolatile;
            BootCount = data.BootCount;
            SequenceNumber = data.SequenceNumber;
            Timestamp = data.Timestamp;
            NumberOfValidFrames = data.NumberOfValidFrames;
            Frame = data.Frame;

            // RequestId and BootCount are 5-bit fields, so 0 to 31 is their full range; a value of
            // 0x1F in RequestId marks an invalid request rather than a range error.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, nameof(RequestId), 0, 31);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), 0, 31);
            // The uint and ushort checks span the whole range of their types and cannot fail; they
            // keep each field's bounds stated in one place.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, nameof(SequenceNumber), 0, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, nameof(Timestamp), 0, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, nameof(NumberOfValidFrames), 0, 65535);
        }

        public static byte CmdId { get; } = 12;

        /// <summary>
        /// Builds the wire form: command byte, 2-byte big-endian length, two flag bytes, sequence
        /// number, timestamp, frame count, then 2 bytes per frame.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<IMmsPeriodicRespiratoryRateModalityV1Frame> frame)
        {
            var result = new List<byte> { 12 };
            // Length counts the 12 bytes after the length field plus the frames, but not the
            // command byte or the length field itself; for 4 frames it is 12 + 8 = 20, so the
            // record takes 23 bytes.
            var length = (ushort)(12 + (frame.Count * 2));
            result.AddRange(length.ToBigEndianBytes(2));
            byte byte3 = 0;
            if (lastAvailableRecord)
                byte3 |= 1;
            if (recordToFollow)
                byte3 |= 2;
            if (interrupted)
                byte3 |= 4;
            // RequestId takes bits 3 to 7; a value above 31 would shift its high bits out of the
            // byte and be lost.
            byte3 |= (byte)(requestId << 3);
            result.Add(byte3);
            byte byte4 = 0;
            if (firstFrameAfterPowerup)
                byte4 |= 1;
            if (dataVolatile)
                byte4 |= 2;
            // BootCount takes bits 2 to 6; a value above 31 spills into bit 7, which the reader
            // masks away.
            byte4 |= (byte)(bootCount << 2);
            result.Add(byte4);
            result.AddRange(sequenceNumber.ToBigEndianBytes(4));
            result.AddRange(timestamp.ToBigEndianBytes(4));
            // numberOfValidFrames is written as given and is not derived from frame.Count, so the
            // caller must keep the two consistent.
            result.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
            foreach (var innerMessage in frame)
            {
                result.AddRange(MmsPeriodicRespiratoryRateModalityV1Frame.ToBytes(innerMessage.RespiratoryRate, innerMessage.Invalid, innerMessage.ValidityValue));
            }

            // Padding
            if (result.Count < 3)
                result.AddRange(new byte[3 - result.Count]);

            return result;
        }

        /// <summary>
        /// Fields the input is too short to hold are read as zero or false instead of throwing;
        /// only the command byte and the length must be present.
        /// </summary>
        public static (ushort Length, bool LastAvailableRecord, bool RecordToFollow, bool Interrupted, byte RequestId, bool FirstFrameAfterPowerup, bool DataVolatile, byte BootCount, uint SequenceNumber, uint Timestamp, ushort NumberOfValidFrames, IReadOnlyList<IMmsPeriodicRespiratoryRateModalityV1Frame> Frame) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 3)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsPeriodicRespiratoryRateModalityV1");
            // The first byte must equal CmdId, so a record of another type is rejected before any
            // field is read.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            ushort length = bytes.GetUInt16(1, true);

            bool lastAvailableRecord = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 1) != 0;
            bool recordToFollow = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 2) != 0;
            bool interrupted = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 4) != 0;
            byte requestId = bytes.Count < 4 ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 3] & 248) >> 3);
            bool firstFrameAfterPowerup = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 1) != 0;
            bool dataVolatile = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 2) != 0;
            byte bootCount = bytes.Count < 5 ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 4] & 124) >> 2);
            uint sequenceNumber = bytes.Count < 9 ? (uint)0 : bytes.GetUInt32(5, true);
            uint timestamp = bytes.Count < 13 ? (uint)0 : bytes.GetUInt32(9, true);
            ushort numberOfValidFrames = bytes.Count < 15 ? (ushort)0 : bytes.GetUInt16(13, true);
            // The frames area is taken from the length field, limited to the bytes actually present,
            // so a length larger than the input yields only the frames the segment holds.
            var frameBytes = Math.Min(length - 12, bytes.Count - 15);
            var frame = MmsPeriodicRespiratoryRateModalityV1Frame.ArrayFromBytes(frameBytes <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, frameBytes));
            // The record spans length + 3 bytes; anything after that is left for the next record.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return ( Length: length, LastAvailableRecord: lastAvailableRecord, RecordToFollow: recordToFollow, Interrupted: interrupted, RequestId: requestId, FirstFrameAfterPowerup: firstFrameAfterPowerup, DataVolatile: dataVolatile, BootCount: bootCount, SequenceNumber: sequenceNumber, Timestamp: timestamp, NumberOfValidFrames: numberOfValidFrames, Frame: frame);
        }

        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// The frames go one per line after the header fields, so the output is multi-line whenever
        /// includeFrames is true and any frames exist.
        /// </summary>
        public string ToString(bool includeFrames)
        {
            var result = new StringBuilder(nameof(MmsPeriodicRespiratoryRateModalityV1) + "(");

            result.Append(string.Format($"Length: {Length}"));

            result.Append(string.Format($", LastAvailableRecord: {LastAvailableRecord}"));

            result.Append(string.Format($", RecordToFollow: {RecordToFollow}"));

            result.Append(string.Format($", Interrupted: {Interrupted}"));

            result.Append(string.Format($", RequestId: {RequestId}"));

            result.Append(string.Format($", FirstFrameAfterPowerup: {FirstFrameAfterPowerup}"));

            result.Append(string.Format($", DataVolatile: {DataVolatile}"));

            result.Append(string.Format($", BootCount: {BootCount}"));

            result.Append(string.Format($", SequenceNumber: {SequenceNumber}"));

            result.Append(string.Format($", Timestamp: {Timestamp}"));

            result.Append(string.Format($", NumberOfValidFrames: {NumberOfValidFrames}"));

            if (includeFrames)
            {
                result.AppendLine(string.Format($", Frame: {Frame.Count}"));
                for (var i = 0; i < Frame.Count; i++)
                {
                    result.Append($@"[{i}]: ");
                    result.AppendLine(Frame[i].ToString());
                }
            }

            result.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");

            result.Append(")");

            return result.ToString();
        }

        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
