using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class MmsOnDemandSpO2ModalityV1 : IMmsOnDemandSpO2ModalityV1
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        ///     Creates a new instance of MmsOnDemandSpO2Modality from the data in <paramref name="rawBytes" />.
        /// </summary>
        /// <param name="rawBytes">Complete byte stream containing the frame to be serialized to <see cref="MmsOnDemandSpO2ModalityV1" />.</param>
        /// <param name="remainingBytes">Contains the remainder of the bytes that were in the provided <paramref name="rawBytes"/> following parsing of an instance of this type.</param>
        public MmsOnDemandSpO2ModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var data = MmsOnDemandSpO2ModalityV1.FromBytes(rawBytes, out remainingBytes);
            this._rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
            Length = data.Item1;
            LastAvailableRecord = data.Item2;
            RecordToFollow = data.Item3;
            Interrupted = data.Item4;
            RequestId = data.Item5;
            FirstFrameAfterPowerup = data.Item6;
            DataVolatile = data.Item7;
            BootCount = data.More.Item1;
            SequenceNumber = data.More.Item2;
            Timestamp = data.More.Item3;
            NumberOfValidFrames = data.More.Item4;
            Frame = data.More.Item5;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, nameof(RequestId), 0, 31);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), 0, 31);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, nameof(SequenceNumber), 0, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, nameof(Timestamp), 0, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, nameof(NumberOfValidFrames), 0, ushort.MaxValue);
        }

        public ushort Length { get; }

        /// <summary>
        ///     When true this is the last available record for this request ID. When false this is not the last available rec.
        /// </summary>
        public bool LastAvailableRecord { get; }

        /// <summary>
        ///     When true a concurrent message will follow to provide additional records for this request ID.
        /// </summary>
        public bool RecordToFollow { get; }

        /// <summary>
        ///     When true the record was interrupted for some reason (e.g. patient moving). Possible interrupting events are:
        ///     * Too much motion
        ///     * Low signal quality
        ///     * Note to implementers: Events must persist > a device-dependant amount of time before indicating an interruption
        /// </summary>
        public bool Interrupted { get; }

        /// <summary>
        ///     Identifies this DRPC
        /// </summary>
        public byte RequestId { get; }

        /// <summary>
        ///     First data frame recorded after the reboot event.
        /// </summary>
        public bool FirstFrameAfterPowerup { get; }

        /// <summary>
        ///     True if data is temporarily not reliable and monotonically incrementing.
        /// </summary>
        public bool DataVolatile { get; }

        /// <summary>
        ///     Boot counter. Counts powerup / reset events.
        /// </summary>
        public byte BootCount { get; }

        /// <summary>
        ///     32-bit frame sequence number. Increments over a DRPC. (T1)
        /// </summary>
        public uint SequenceNumber { get; }

        /// <summary>
        ///     32-bit frame timestamp. Increments by (1 / device sample rate) per data frame. Delta between frames increments
        ///     (wraps around on overflow / rollover). (T2)
        /// </summary>
        public uint Timestamp { get; }

        /// <summary>
        ///     Number of data frames valid
        /// </summary>
        public ushort NumberOfValidFrames { get; }

        /// <summary>
        ///     SpO2 data frames.
        /// </summary>
        public IReadOnlyList<IMmsOnDemandSpO2ModalityV1Frame> Frame { get; }

        /// <summary>
        ///     The CmdId / command that this message class represents.
        /// </summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.OnDemandSpO2;

        /// <summary>
        ///     Serializes the MmsOnDemandSpO2Modality message to bytes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<IMmsOnDemandSpO2ModalityV1Frame> frame)
        {
            var bytes = new List<byte>();
            bytes.AddRange(6.ToBigEndianBytes(1));
            var length = (ushort)(12 + frame.Count * 2);
            bytes.AddRange(length.ToBigEndianBytes(2));
            byte temp = 0;
            if (lastAvailableRecord)
            {
                temp |= 0b00000001;
            }

            if (recordToFollow)
            {
                temp |= 0b00000010;
            }

            if (interrupted)
            {
                temp |= 0b00000100;
            }

            temp |= (byte)(requestId << 3);
            bytes.Add(temp);
            temp = 0;
            if (firstFrameAfterPowerup)
            {
                temp |= 0b00000001;
            }

            if (dataVolatile)
            {
                temp |= 0b00000010;
            }

            temp |= (byte)(bootCount << 2);
            bytes.Add(temp);
            bytes.AddRange(sequenceNumber.ToBigEndianBytes(4));
            bytes.AddRange(timestamp.ToBigEndianBytes(4));
            bytes.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
            foreach (var subMessage in frame)
            {
                bytes.AddRange(MmsOnDemandSpO2ModalityV1Frame.ToBytes(subMessage.Spo2, subMessage.LowSignalQuality, subMessage.ExcessiveMotion, subMessage.Immature, subMessage.LowReading));
            }

            if (bytes.Count < 3)
            {
                bytes.AddRange(new byte[3 - bytes.Count]);
            }

            return bytes;
        }

        public static (ushort Length, bool LastAvailableRecord, bool RecordToFollow, bool Interrupted, byte RequestId, bool FirstFrameAfterPowerup, bool DataVolatile, (byte BootCount, uint SequenceNumber, uint Timestamp, ushort NumberOfValidFrames, IReadOnlyList<IMmsOnDemandSpO2ModalityV1Frame> Frame) More) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 3)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsOnDemandSpO2ModalityV1");
            }

            if (bytes.Array[bytes.Offset] != 6)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            var length = bytes.GetUInt16(1);
            if (length > 12 && bytes.Count < length + 3)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains fewer bytes than the length declared for MmsOnDemandSpO2ModalityV1");
            }
            var lastAvailableRecord = bytes.Count >= 4 && (bytes.Array[bytes.Offset+3] & 0b00000001) != 0;
            var recordToFollow = bytes.Count >= 4 && (bytes.Array[bytes.Offset+3] & 0b00000010) != 0;
            var interrupted = bytes.Count >= 4 && (bytes.Array[bytes.Offset+3] & 0b00000100) != 0;
            var requestId = bytes.Count < 4 ? (byte) 0 : (byte)((bytes.Array[bytes.Offset+3] & 0b11111000) >> 3);
            var firstFrameAfterPowerup = bytes.Count >= 5 && (bytes.Array[bytes.Offset+4] & 0b00000001) != 0;
            var dataVolatile = bytes.Count >= 5 && (bytes.Array[bytes.Offset+4] & 0b00000010) != 0;
            var bootCount = bytes.Count < 5 ? (byte) 0 : (byte)((bytes.Array[bytes.Offset+4] & 0b01111100) >> 2);
            var sequenceNumber = bytes.Count < 9 ? (uint) 0 : bytes.GetUInt32(5);
            var timestamp = bytes.Count < 13 ? (uint) 0 : bytes.GetUInt32(9);
            var numberOfValidFrames = bytes.Count < 15 ? (ushort) 0 : bytes.GetUInt16(13);
            var frame = MmsOnDemandSpO2ModalityV1Frame.ArrayFromBytes(length - 12 <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, length - 12));
            remainingBytes = bytes.Count > length + 3
                    ? bytes.Skip(length + 3)
                    : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, (bootCount, sequenceNumber, timestamp, numberOfValidFrames, frame));
        }

        public override string ToString()
        {
            return ToString(true);
        }

        public string ToString(bool includeFrames)
        {
            var sb = new StringBuilder("MmsOnDemandSpO2ModalityV1(");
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

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
