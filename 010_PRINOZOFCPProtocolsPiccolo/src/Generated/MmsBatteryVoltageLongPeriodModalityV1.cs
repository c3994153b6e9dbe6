/*
 * Encodes and decodes one battery-voltage long-period record whose first byte is 235, followed by
 * a two-byte length, a fixed 12-byte header and raw frame bytes. The constructor passes the input
 * to FromBytes, copies the returned tuple into read-only properties, and keeps the slice that
 * formed this record for GetBytes and ToString. Any bytes after the record come back through
 * remainingBytes, so a caller can parse the next record from them. ToBytes builds the same layout
 * from separate values and works out the length field itself.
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
    /// Every property is set only in the constructor, so an instance does not change after it is
    /// built.
    /// </summary>
    internal class MmsBatteryVoltageLongPeriodModalityV1 : IMmsBatteryVoltageLongPeriodModalityV1
    {
        /// <summary>
        /// The bytes of this record as received, used by GetBytes and the hex dump in ToString; it
        /// is a segment over the caller's array, not a copy.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// FromBytes throws when there are fewer than 3 bytes or the first byte is not 235, so
        /// those errors come out of this constructor before any property is set.
        /// </summary>
        public MmsBatteryVoltageLongPeriodModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var parsed = FromBytes(rawBytes, out remainingBytes);
            // When more bytes follow, the stored slice runs from the input's start to where
            // remainingBytes begins, e.g. input at offset 100 and remaining at 119 keep 19 bytes;
            // otherwise the whole input is kept, even if it is shorter than the declared length.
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

            // RequestId and BootCount are 5-bit fields in the header, hence 0 to 31; the other
            // checks use the full range of their types.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, nameof(RequestId), (byte)0, (byte)31);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), (byte)0, (byte)31);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, nameof(SequenceNumber), 0u, 4294967295);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, nameof(Timestamp), 0u, 4294967295);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, nameof(NumberOfValidFrames), (ushort)0, (ushort)65535);
        }

        #region Properties
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.BatteryVoltageLongPeriod;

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
        /// Writes byte 0 the command, bytes 1-2 the length, byte 3 the flags with requestId, byte 4
        /// the flags with bootCount, then sequenceNumber, timestamp and numberOfValidFrames, then
        /// frameBytes. numberOfValidFrames is written as given and is not derived from frameBytes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)
        {
            var bytes = new List<byte>();
            bytes.AddRange(235.ToBigEndianBytes(1));
            // Length counts the bytes after the command and length prefix: 2 flag bytes plus 4 + 4
            // + 2 make 12, plus the frames, e.g. 4 frame bytes give 16 and a 19-byte record. The
            // ushort cast wraps above 65523 frame bytes.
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
            // requestId fills bits 3-7 and the byte cast drops anything above 31, e.g. requestId 5
            // with lastAvailableRecord set gives 40 | 1 = 41.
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
            // bootCount starts at bit 2; FromBytes reads only bits 2-6 (mask 124), so only 0 to 31
            // come back unchanged.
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
        /// Only 3 bytes are required: each later field is read only if the input reaches it, and is
        /// otherwise false or 0, so a cut-off record still parses. Indexes are counted from
        /// bytes.Offset.
        /// </summary>
        public static (ushort Length, bool LastAvailableRecord, bool RecordToFollow, bool Interrupted, byte RequestId, bool FirstFrameAfterPowerup, bool DataVolatile, byte BootCount, uint SequenceNumber, uint Timestamp, ushort NumberOfValidFrames, IReadOnlyList<byte> FrameBytes) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 3)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsBatteryVoltageLongPeriodModalityV1");
            }
            if (bytes.Array[bytes.Offset] != 235)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value", null);
            }
            // The declared length decides both the frame slice and where the next record starts;
            // it is not compared with bytes.Count.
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
            // Mask 248 keeps bits 3-7 of byte 3, e.g. 0x29 gives 0x28 >> 3 = 5, the inverse of the
            // packing in ToBytes.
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
            var bootCount = (bytes.Count < 5) ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 4] & 124) >> 2);
            // A multi-byte field is read only when all of it is present: sequenceNumber needs 9
            // bytes (indexes 5-8), timestamp 13 and numberOfValidFrames 15.
            var sequenceNumber = (bytes.Count < 9) ? (uint)0 : bytes.GetUInt32((5), true);
            var timestamp = (bytes.Count < 13) ? (uint)0 : bytes.GetUInt32((9), true);
            var numberOfValidFrames = (bytes.Count < 15) ? (ushort)0 : bytes.GetUInt16((13), true);
            // The frame data starts at offset 15, right after the fixed fields, and is length
            // minus 12 bytes long, cut to what the input holds. It is a view on the input array, not a copy.
            var frameCount = Math.Min(length - 12, bytes.Count - 15);
            var frameBytes = frameCount <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>((bytes.Array), bytes.Offset + 15, frameCount);

            // The record spans length + 3 bytes, e.g. 25 input bytes with length 16 leave 6 for
            // the next parse; an input no longer than the record leaves an empty segment.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes);
        }

        public override string ToString()
        {
            // The parameterless form always lists the frame bytes.
            return ToString(true);
        }

        public string ToString(bool includeFrames)
        {
            var result = new StringBuilder($"MmsBatteryVoltageLongPeriodModalityV1(");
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

            // The dump shows the bytes as received, so with a short input the fields that
            // defaulted to 0 have no matching bytes here.
            result.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            result.Append(")");
            return result.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the received slice, not a fresh encoding through ToBytes.
            return _rawBytes;
        }
    }
}
