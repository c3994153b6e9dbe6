/*
 * Parses and builds one BLE stream statistics record, first byte 13, made of a two-byte length, a
 * fixed 12-byte header and a list of frames decoded by MmsBleStreamStatisticsModalityV1Frame.
 * FromBytes reads the header fields, hands the frame area to
 * MmsBleStreamStatisticsModalityV1Frame.ArrayFromBytes and returns everything as a tuple; the
 * constructor copies that tuple into properties, keeps this record's slice of the input and
 * returns the rest through remainingBytes. ToBytes writes the header and asks the frame type to
 * encode each frame, sizing the length field at 10 bytes per frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Same header as the battery-voltage records, but the frame area is turned into frame objects
    /// rather than kept as raw bytes.
    /// </summary>
    internal class MmsBleStreamStatisticsModalityV1 : IMmsBleStreamStatisticsModalityV1
    {
        /// <summary>
        /// The input slice of this one record, shared with the caller's array, used by GetBytes and
        /// the hex dump.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// FromBytes rejects fewer than 3 bytes or a first byte other than 13, so the constructor
        /// throws before setting properties.
        /// </summary>
        public MmsBleStreamStatisticsModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var parsed = FromBytes(rawBytes, out remainingBytes);
            // With bytes left over, the kept slice ends where remainingBytes starts, e.g. offset
            // 10 and remaining at 45 keep 35 bytes; with none left, the whole input is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Length = parsed.Length;
            LastAvailableRecord = parsed.LastAvailableRecord;
            RecordToFollow = parsed.RecordToFollow;
            Interrupted = parsed.Interrupted;
            RequestId = parsed.RequestId;
            FirstFrameAfterPowerup = parsed.FirstFrameAfterPowerup;
            DataVolatile = parsed.DataVolatile;
            BootCount = parsed.BootCount;
            SequenceNumber = parsed.SequenceNumber;
            Timestamp = parsed.Timestamp;
            NumberOfValidFrames = parsed.NumberOfValidFrames;
            Frame = parsed.Frame;

            // RequestId and BootCount occupy 5 bits each, so 0 to 31; the rest are checked over
            // their full type ranges.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, nameof(RequestId), (byte)0, (byte)31);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), (byte)0, (byte)31);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, nameof(SequenceNumber), 0u, 4294967295);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, nameof(Timestamp), 0u, 4294967295);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, nameof(NumberOfValidFrames), (ushort)0, (ushort)65535);
        }

        #region Properties
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.BleStreamStatistics;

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
        /// <summary>
        /// Parsed frame objects; their count comes from the frame area's size, not from
        /// NumberOfValidFrames.
        /// </summary>
        public IReadOnlyList<IMmsBleStreamStatisticsModalityV1Frame> Frame { get; }
        #endregion
        /// <summary>
        /// The header is written exactly as in the battery-voltage records; each frame is then
        /// encoded from its DataFlagStreamStart and PacketErrorRate alone.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<IMmsBleStreamStatisticsModalityV1Frame> frame)
        {
            var bytes = new List<byte>();
            bytes.AddRange(13.ToBigEndianBytes(1));
            // Length takes every frame as 10 bytes: 12 header bytes plus 3 frames give 42 and a
            // 45-byte record. If a frame's encoding is not 10 bytes, the field and the written
            // bytes disagree. The ushort cast wraps past 6552 frames.
            var length = (ushort)(12 + frame.Count * 10);
            bytes.AddRange(((ushort)(length)).ToBigEndianBytes(2));
            byte value = 0;
            if (lastAvailableRecord)
            {
                value = (byte)(value | 1);
            }
            if (recordToFollow)
            {
                value = (byte)(value | 2);
            }
            if (interrupted)
            {
                value = (byte)(value | 4);
            }
            // requestId takes bits 3-7 above the three flag bits; the byte cast keeps only its low
            // 5 bits.
            value = (byte)(value | (byte)(requestId << 3));
            bytes.Add((byte)value);
            value = 0;
            if (firstFrameAfterPowerup)
            {
                value = (byte)(value | 1);
            }
            if (dataVolatile)
            {
                value = (byte)(value | 2);
            }
            // bootCount takes bits 2-6; values over 31 set bit 7 or are cut off, and FromBytes
            // does not read them back.
            value = (byte)(value | (byte)(bootCount << 2));
            bytes.Add((byte)value);
            bytes.AddRange((sequenceNumber).ToBigEndianBytes(4));
            bytes.AddRange((timestamp).ToBigEndianBytes(4));
            // numberOfValidFrames is written as supplied and is not set from frame.Count.
            bytes.AddRange((numberOfValidFrames).ToBigEndianBytes(2));
            // Frames are written in list order, so FromBytes gives them back in the same order
            // when each is the size the length field assumes.
            foreach (var b in frame)
            {
                bytes.AddRange(MmsBleStreamStatisticsModalityV1Frame.ToBytes(b.DataFlagStreamStart, b.PacketErrorRate));
            }

            if (bytes.Count < 3)
            {
                bytes.AddRange(new byte[3 - bytes.Count]);
            }
            return bytes;
        }

        /// <summary>
        /// Past the 3 required bytes, each field is read only when the input holds it and is
        /// otherwise false or 0; indexes are taken from bytes.Offset.
        /// </summary>
        public static (ushort Length, bool LastAvailableRecord, bool RecordToFollow, bool Interrupted, byte RequestId, bool FirstFrameAfterPowerup, bool DataVolatile, byte BootCount, uint SequenceNumber, uint Timestamp, ushort NumberOfValidFrames, IReadOnlyList<IMmsBleStreamStatisticsModalityV1Frame> Frame) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 3)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsBleStreamStatisticsModalityV1");
            }
            if (bytes.Array[bytes.Offset] != 13)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value", null);
            }
            // Nothing checks this length against the input: it alone sets the frame area and where
            // the next record begins.
            ushort length = bytes.GetUInt16(1, true);
            bool lastAvailableRecord = false;
            if (bytes.Count >= 4)
            {
                lastAvailableRecord = (bytes.Array[bytes.Offset + 3] & 1) != 0;
            }
            bool recordToFollow = false;
            if (bytes.Count >= 4)
            {
                recordToFollow = (bytes.Array[bytes.Offset + 3] & 2) != 0;
            }
            bool interrupted = false;
            if (bytes.Count >= 4)
            {
                interrupted = (bytes.Array[bytes.Offset + 3] & 4) != 0;
            }
            // Mask 248 takes the top 5 bits of byte 3, e.g. 0x42 gives 0x40 >> 3 = 8 with
            // recordToFollow set.
            var requestId = (bytes.Count < 4) ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 3] & 248) >> 3);
            bool firstFrameAfterPowerup = false;
            if (bytes.Count >= 5)
            {
                firstFrameAfterPowerup = (bytes.Array[bytes.Offset + 4] & 1) != 0;
            }
            bool dataVolatile = false;
            if (bytes.Count >= 5)
            {
                dataVolatile = (bytes.Array[bytes.Offset + 4] & 2) != 0;
            }
            // Mask 124 takes bits 2-6 of byte 4, e.g. 0x7D gives 0x7C >> 2 = 31 with
            // firstFrameAfterPowerup set.
            var bootCount = (bytes.Count < 5) ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 4] & 124) >> 2);
            // Each field needs all its bytes: 9 for sequenceNumber, 13 for timestamp, 15 for
            // numberOfValidFrames.
            var sequenceNumber = (bytes.Count < 9) ? (uint)0 : bytes.GetUInt32((5), true);
            var timestamp = (bytes.Count < 13) ? (uint)0 : bytes.GetUInt32((9), true);
            var numberOfValidFrames = (bytes.Count < 15) ? (ushort)0 : bytes.GetUInt16((13), true);
            // The frame area starts at offset 15 and is length minus 12 bytes long, but no longer
            // than the bytes present in the input. If that is zero or less, an empty list of
            // frames is parsed.
            var frameLength = Math.Min(length - 12, bytes.Count - 15);
            var frame = MmsBleStreamStatisticsModalityV1Frame.ArrayFromBytes(frameLength <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>((bytes.Array), bytes.Offset + 15, frameLength));

            // A record is length + 3 bytes long, e.g. 50 input bytes with length 42 leave 5 for
            // the next record; when nothing follows, remainingBytes is empty.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, bootCount, sequenceNumber, timestamp, numberOfValidFrames, frame);
        }

        public override string ToString()
        {
            // Always includes the frame list.
            return ToString(true);
        }

        public string ToString(bool includeFrames)
        {
            var result = new StringBuilder($"MmsBleStreamStatisticsModalityV1(");
            result.Append($"Length: {Length}");

            result.Append($", LastAvailableRecord: {LastAvailableRecord}");

            result.Append($", RecordToFollow: {RecordToFollow}");

            result.Append($", Interrupted: {Interrupted}");

            result.Append($", RequestId: {RequestId}");

            result.Append($", FirstFrameAfterPowerup: {FirstFrameAfterPowerup}");

            result.Append($", DataVolatile: {DataVolatile}");

            result.Append($", BootCount: {BootCount}");

            result.Append($", SequenceNumber: {SequenceNumber}");

            result.Append($", Timestamp: {Timestamp}");

            result.Append($", NumberOfValidFrames: {NumberOfValidFrames}");

            if (includeFrames)
            {
                // Unlike the battery-voltage records, this writes each frame on its own line, so
                // the result spans several lines.
                result.AppendLine($", Frame: {Frame.Count}");
                for (int i = 0; i < Frame.Count; i++)
                {
                    result.Append($"[{i}]: ");
                    result.AppendLine(Frame[i].ToString());
                }
            }

            // Shows the received bytes, which may be fewer than the header's declared length + 3.
            result.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            result.Append(")");
            return result.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the bytes as received rather than re-encoding the properties with ToBytes.
            return _rawBytes;
        }
    }
}
