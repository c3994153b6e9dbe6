/*
 * Reads and writes one battery-voltage short-period record, marked by first byte 234, with the
 * same layout as the long-period record: a two-byte length, 12 bytes of flags, counters and
 * timestamp, then raw frame bytes. The constructor parses through FromBytes, copies the tuple into
 * properties and keeps just this record's slice of the input; bytes beyond it are handed back in
 * remainingBytes for the next parse. ToBytes is the encoding side and computes the length field
 * from the frame count.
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
    /// The properties have no setters, so an instance keeps the values parsed in its constructor.
    /// </summary>
    internal class MmsBatteryVoltageShortPeriodModalityV1 : IMmsBatteryVoltageShortPeriodModalityV1
    {
        /// <summary>
        /// Segment over the caller's array covering this record, shown by ToString and returned by
        /// GetBytes.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// A too-short input or a first byte other than 234 makes FromBytes throw here, before any
        /// property is assigned.
        /// </summary>
        public MmsBatteryVoltageShortPeriodModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var parsed = FromBytes(rawBytes, out remainingBytes);
            // With trailing bytes, only the span up to remainingBytes.Offset is kept, e.g. start 0
            // and remaining at 27 keep 27 bytes; with none, the whole input segment is kept.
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
            FrameBytes = parsed.FrameBytes;

            // The two 5-bit header fields are bounded at 31; the 32-bit and 16-bit fields are
            // checked against their full type ranges.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, nameof(RequestId), (byte)0, (byte)31);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), (byte)0, (byte)31);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, nameof(SequenceNumber), 0u, 4294967295);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, nameof(Timestamp), 0u, 4294967295);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, nameof(NumberOfValidFrames), (ushort)0, (ushort)65535);
        }

        #region Properties
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.BatteryVoltageShortPeriod;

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
        /// <summary>
        /// numberOfValidFrames is written as passed in; nothing ties it to frameBytes.Count, and
        /// only the length field reflects the frame data.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)
        {
            var bytes = new List<byte>();
            bytes.AddRange(234.ToBigEndianBytes(1));
            // The 12 covers the two flag bytes and the 4-, 4- and 2-byte fields after the length
            // field, e.g. 10 frame bytes give length 22 and a 25-byte record; above 65523 frame
            // bytes the ushort cast wraps.
            var length = (ushort)(12 + frameBytes.Count);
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
            // Bits 0-2 hold the three flags and bits 3-7 requestId; a requestId over 31 loses its
            // high bits in the byte cast, e.g. 33 is written as 1.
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
            // FromBytes masks byte 4 with 124, so bit 7, set by a bootCount of 32 or more, is not
            // read back.
            value = (byte)(value | (byte)(bootCount << 2));
            bytes.Add((byte)value);
            bytes.AddRange((sequenceNumber).ToBigEndianBytes(4));
            bytes.AddRange((timestamp).ToBigEndianBytes(4));
            bytes.AddRange((numberOfValidFrames).ToBigEndianBytes(2));
            bytes.AddRange(frameBytes);

            if (bytes.Count < 3)
            {
                bytes.AddRange(new byte[3 - bytes.Count]);
            }
            return bytes;
        }

        /// <summary>
        /// Requires at least 3 bytes; fields past the end of the input default to false or 0
        /// instead of throwing, and indexes are relative to bytes.Offset.
        /// </summary>
        public static (ushort Length, bool LastAvailableRecord, bool RecordToFollow, bool Interrupted, byte RequestId, bool FirstFrameAfterPowerup, bool DataVolatile, byte BootCount, uint SequenceNumber, uint Timestamp, ushort NumberOfValidFrames, IReadOnlyList<byte> FrameBytes) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 3)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsBatteryVoltageShortPeriodModalityV1");
            }
            if (bytes.Array[bytes.Offset] != 234)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value", null);
            }
            // This length is trusted as given: it sets the frame span and the start of
            // remainingBytes, whether or not the input is that long.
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
            // Mask 248 keeps bits 3-7, e.g. byte 0xF9 gives 0xF8 >> 3 = 31 with
            // lastAvailableRecord set.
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
            // Mask 124 keeps bits 2-6, e.g. 0x0E gives 0x0C >> 2 = 3 with dataVolatile set.
            var bootCount = (bytes.Count < 5) ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 4] & 124) >> 2);
            // Thresholds 9, 13 and 15 are the first counts that hold the whole field at indexes
            // 5-8, 9-12 and 13-14.
            var sequenceNumber = (bytes.Count < 9) ? (uint)0 : bytes.GetUInt32((5), true);
            var timestamp = (bytes.Count < 13) ? (uint)0 : bytes.GetUInt32((9), true);
            var numberOfValidFrames = (bytes.Count < 15) ? (ushort)0 : bytes.GetUInt16((13), true);
            // The frames begin at offset 15 and span length minus 12 bytes, cut at the end of the
            // input. The result shares the input array.
            var frameCount = Math.Min(length - 12, bytes.Count - 15);
            var frameBytes = frameCount <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>((bytes.Array), bytes.Offset + 15, frameCount);

            // Everything from index length + 3 on is the next record, e.g. 30 bytes with length 22
            // leave 5; otherwise remainingBytes is empty.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes);
        }

        public override string ToString()
        {
            // Lists the frame bytes; callers wanting a shorter string pass false.
            return ToString(true);
        }

        public string ToString(bool includeFrames)
        {
            var result = new StringBuilder($"MmsBatteryVoltageShortPeriodModalityV1(");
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
                result.Append($", FrameBytes: {FrameBytes.Count}");
                for (int i = 0; i < FrameBytes.Count; i++)
                {
                    result.Append(" 0x" + FrameBytes[i].ToString("X2"));
                }
            }

            // These are the received bytes, so they can be fewer than the length + 3 the header
            // declares.
            result.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            result.Append(")");
            return result.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            // The raw received slice is returned, so any change to the caller's array shows up
            // here too.
            return _rawBytes;
        }
    }
}
