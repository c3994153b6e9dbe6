using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// One activity-memory record sent by the device: command id byte, 16-bit big-endian Length, 12
    /// header bytes, then frame bytes. Length counts the header and frame bytes, so the total is
    /// Length + 3.
    /// </summary>
    internal class MmsActiveMemoryLongPeriodModalityV1 : IMmsActiveMemoryLongPeriodModalityV1, IMmsBaseModalityV1
    {
        #region Private fields
        private readonly ArraySegment<byte> _rawBytes;
        #endregion

        #region Constructors
        /// <summary>
        /// Converts raw ActiveMemoryLongPeriodModalityRecordsV1 message into its typed fields representation.
        /// The remaining unprocessed bytes are available from the <param name="remainingBytes" /> field.
        /// </summary>
        /// <param name="rawBytes">Byte array containing the command to extract.</param>
        /// <param name="remainingBytes">Byte array containing the remaining bytes outside of this message.</param>
        public MmsActiveMemoryLongPeriodModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var values = FromBytes(rawBytes, out remainingBytes);
            // Keeps only this record's bytes, ending where remainingBytes starts, or the whole
            // input when nothing follows.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Length = values.Length;
            LastAvailableRecord = values.LastAvailableRecord;
            RecordToFollow = values.RecordToFollow;
            Interrupted = values.Interrupted;
            RequestId = values.RequestId;
            FirstFrameAfterPowerup = values.FirstFrameAfterPowerup;
            DataVolatile = values.DataVolatile;
            BootCount = values.BootCount;
            SequenceNumber = values.SequenceNumber;
            Timestamp = values.Timestamp;
            NumberOfValidFrames = values.NumberOfValidFrames;
            FrameBytes = values.FrameBytes;
            // RequestId and BootCount come from 5-bit fields, so the 0 to 31 bound always holds
            // for decoded values.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, nameof(RequestId), (byte)0, (byte)31);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), (byte)0, (byte)31);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, nameof(SequenceNumber), 0u, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, nameof(Timestamp), 0u, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, nameof(NumberOfValidFrames), (ushort)0, ushort.MaxValue);
        }
        #endregion

        #region Public properties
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
        #endregion

        #region Public static methods

        #region Modality CmdId

        /// <summary>
        /// Gets the command ID that a Active Memory modality request will respond with.
        /// </summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.ActiveMemoryLongPeriod; // Command ID ActiveMemoryLongPeriodModalityRecords

        #endregion

        /// <summary>
        /// Converts ActiveMemoryLongPeriodModalityRecordsV1 fields into an array of bytes.
        /// </summary>
        /// <param name="lastAvailableRecord">Bool indicating the modality is complete and that this is the last record.</param>
        /// <param name="recordToFollow">Bool indicating the other modality data followed after this.</param>
        /// <param name="interrupted">Bool indicating if the enumeration attempt terminated prematurely before all records were retrieved.</param>
        /// <param name="requestId">Incrementing number indicating which read attempt this information is related to.</param>
        /// <param name="firstFrameAfterPowerup">Indicates that this is the first (oldest) frame after a power cycle.</param>
        /// <param name="dataVolatile">Last frame was invalid because the records got overwritten during DMA by new coming records.</param>
        /// <param name="bootCount"> - Event count. </param>
        /// <param name="sequenceNumber"> - Cumulative event count. </param>
        /// <param name="timestamp">MMs timestamp of this frame.</param>
        /// <param name="numberOfValidFrames">Incrementing sequence number indiciating the number of frames contained in this message. If 0, lastAvailable should be set.</param>
        /// <param name="frameBytes">Contains a list of all the activity counter data.  values. Valid Range: From 0 up to 65535.</param>
        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)
        {
            var _bytes = new List<byte>();
            // CmdId encoding
            _bytes.AddRange(((int)CmdId).ToBigEndianBytes(1));
            // Length = all fields
            ushort Length = (ushort)(12 + frameBytes.Count);
            _bytes.AddRange(Length.ToBigEndianBytes(2));
            // lastAvailableRecord encoding
            byte lastAvailableRecordByte = 0;
            if (lastAvailableRecord)
            {
                lastAvailableRecordByte |= 0x1;
            }
            // recordToFollow encoding
            if (recordToFollow)
            {
                lastAvailableRecordByte |= 0x2;
            }
            // interrupted encoding
            if (interrupted)
            {
                lastAvailableRecordByte |= 0x4;
            }
            // requestId encoding
            lastAvailableRecordByte |= (byte)(requestId << 3);
            _bytes.Add(lastAvailableRecordByte);
            // firstFrameAfterPowerup encoding
            byte firstFrameAndVolatile = 0;
            if (firstFrameAfterPowerup)
            {
                firstFrameAndVolatile |= 0x1;
            }
            // dataVolatile encoding
            if (dataVolatile)
            {
                firstFrameAndVolatile |= 0x2;
            }
            // bootCount encoding
            firstFrameAndVolatile |= (byte)(bootCount << 2);
            _bytes.Add(firstFrameAndVolatile);
            // SequenceNumber encoding
            _bytes.AddRange(sequenceNumber.ToBigEndianBytes(4));
            // Timestamp encoding
            _bytes.AddRange(timestamp.ToBigEndianBytes(4));
            // NumberOfValidFrames encoding
            _bytes.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
            // FrameBytes encoding
            _bytes.AddRange(frameBytes);
            // Append padding that was not explicitly included in the encoding to the data.
            if(_bytes.Count < 3)
            {
                _bytes.AddRange(new byte[3 - _bytes.Count]);
            }
            return _bytes;
        }

        /// <summary>
        /// Converts ActiveMemoryLongPeriodModalityRecordsV1 from a byte array into its typed fields representation.
        /// The remaining unprocessed bytes are available from the <param name="remainingBytes" /> field.
        /// </summary>
        /// <param name="bytes">Byte array containing the command to extract.</param>
        /// <param name="remainingBytes">Byte array containing the remaining bytes outside of this message.</param>
        public static (ushort Length, bool LastAvailableRecord, bool RecordToFollow, bool Interrupted, byte RequestId, bool FirstFrameAfterPowerup, bool DataVolatile, byte BootCount, uint SequenceNumber, uint Timestamp, ushort NumberOfValidFrames, IReadOnlyList<byte> FrameBytes) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 3)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes),
                    "Data contains less than the minimum number of bytes for MmsActiveMemoryLongPeriodModalityV1");
            }

            // Checked before Length, so a mismatched record fails here with a protocol exception
            // rather than a length error.
            if (bytes.Array[bytes.Offset] != (byte)CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Length
            var Length = bytes.GetUInt16(1, true);

            // Verify Length
            if (bytes.Count < Length + 3)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes),
                    "The aid returned insufficient data for MmsActiveMemoryLongPeriodModalityV1");
            }

            // LastAvailableRecord
            var LastAvailableRecord = (bytes.Count < 4) ? false : (bytes.Array[bytes.Offset + 3] & 0x1) != 0;

            // RecordToFollow
            var RecordToFollow = (bytes.Count < 4) ? false : (bytes.Array[bytes.Offset + 3] & 0x2) != 0;

            // Interrupted
            var Interrupted = (bytes.Count < 4) ? false : (bytes.Array[bytes.Offset + 3] & 0x4) != 0;

            // RequestId
            var RequestId = (bytes.Count < 4) ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 3] & 0xf8) >> 3);

            // FirstFrameAndVolatile
            var FirstFrameAfterPowerup = (bytes.Count < 5) ? false : (bytes.Array[bytes.Offset + 4] & 0x1) != 0;
            var DataVolatile = (bytes.Count < 5) ? false : (bytes.Array[bytes.Offset + 4] & 0x2) != 0;

            // BootCount
            var BootCount = (bytes.Count < 5) ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 4] & 0x7c) >> 2);

            // SequenceNumber
            var SequenceNumber = (bytes.Count < 9) ? 0u : bytes.GetUInt32(5, true);

            // Timestamp
            var Timestamp = (bytes.Count < 13) ? 0u : bytes.GetUInt32(9, true);

            // NumberOfValidFrames
            var NumberOfValidFrames = (bytes.Count < 15) ? (ushort)0 : bytes.GetUInt16(13, true);
            if (Length > 12 && bytes.Count < Length + 3)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains fewer bytes than the length field of MmsActiveMemoryLongPeriodModalityV1 specifies");
            // Frames start at offset 15 and run for Length - 12 bytes. For example, Length 20
            // gives 8 frame bytes at offsets 15 to 22. The segment points into the caller's array
            // rather than copying it.
            var FrameBytes = Length - 12 <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, Length - 12);

            // Return the remaining bytes outside of this message
            remainingBytes = bytes.Count > Length + 3 ? bytes.Skip(Length + 3) : PiccoloProtocolExtensions.EmptyByteArray;

            return (Length, LastAvailableRecord, RecordToFollow, Interrupted, RequestId, FirstFrameAfterPowerup, DataVolatile, BootCount, SequenceNumber, Timestamp, NumberOfValidFrames, FrameBytes);
        }
        #endregion

        #region Public overrides

        /// <summary>
        /// String representation of the message for easy logging and debugging.
        /// </summary>
        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// includeFrames false leaves out the frame dump but keeps the raw bytes, which still
        /// contain the frames.
        /// </summary>
        public string ToString(bool includeFrames)
        {
            var builder = new StringBuilder("MmsActiveMemoryLongPeriodModalityV1(");
            builder.Append($"Length: {Length}");
            builder.Append($", LastAvailableRecord: {LastAvailableRecord}");
            builder.Append($", RecordToFollow: {RecordToFollow}");
            builder.Append($", Interrupted: {Interrupted}");
            builder.Append($", RequestId: {RequestId}");
            builder.Append($", FirstFrameAfterPowerup: {FirstFrameAfterPowerup}");
            builder.Append($", DataVolatile: {DataVolatile}");
            builder.Append($", BootCount: {BootCount}");
            builder.Append($", SequenceNumber: {SequenceNumber}");
            builder.Append($", Timestamp: {Timestamp}");
            builder.Append($", NumberOfValidFrames: {NumberOfValidFrames}");
            if (includeFrames)
            {
                builder.Append($", FrameBytes: {FrameBytes.Count}");
                for (int i = 0; i < FrameBytes.Count; i++)
                {
                    builder.Append($" 0x{FrameBytes[i].ToString("X2")}");
                }
            }
            builder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            builder.Append(")");
            return builder.ToString();
        }
        #endregion

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
