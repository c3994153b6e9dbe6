/*
 * Decodes and encodes one short-period system log frame. Its layout matches the long-period frame
 * byte for byte, and only the expected first byte differs. A three-byte header holds the modality
 * identifier and a big-endian length, followed by two packed flag bytes, a sequence number, a
 * timestamp, a valid-frame count and a record byte. The constructor decodes through FromBytes,
 * fills read-only properties and keeps the frame's slice of the input. The remaining-bytes output
 * lets a caller move on to whatever frame follows in the same buffer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>SysLogFrameShortPeriodModality_V1</summary>
    internal class MmsSystemShortPeriodModalityV1 : IMmsSystemShortPeriodModalityV1
    {
        /// <summary>
        /// Refers to the caller's array rather than a copy and covers only the bytes this frame was
        /// decoded from.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
    
    
        public MmsSystemShortPeriodModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var values = FromBytes(rawBytes, out remainingBytes);
            // The length is the distance from the input start to where the leftover bytes begin,
            // e.g. 16 when remaining starts 16 bytes in; with nothing left over the entire input
            // is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Length = values.Item1;
            LastAvailableRecord = values.Item2;
            RecordToFollow = values.Item3;
            Interrupted = values.Item4;
            RequestId = values.Item5;
            FirstFrameAfterPowerup = values.Item6;
            DataVolatile = values.Item7;
            BootCount = values.Item8.Item1;
            SequenceNumber = values.Item8.Item2;
            Timestamp = values.Item8.Item3;
            NumberOfValidFrames = values.Item8.Item4;
            Record = values.Item8.Item5;
            // Both fields come from five-bit slices of a byte, which is why their accepted range
            // is 0 to 31.
            RequestId.ThrowIfOutOfBounds("RequestId", 0, 31);
            BootCount.ThrowIfOutOfBounds("BootCount", 0, 31);
            SequenceNumber.ThrowIfOutOfBounds("SequenceNumber", 0, UInt32.MaxValue);
            Timestamp.ThrowIfOutOfBounds("Timestamp", 0, UInt32.MaxValue);
            NumberOfValidFrames.ThrowIfOutOfBounds("NumberOfValidFrames", 0, UInt16.MaxValue);
        }
    

        #region Properties

        /// <summary>
        /// Written as the first byte by ToBytes, while FromBytes tests that byte against the
        /// literal 0xF3 and does not consult this property.
        /// </summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.SystemShortPeriod;
    
        public UInt16 Length { get; }
    
        public Boolean LastAvailableRecord { get; }
    
        public Boolean RecordToFollow { get; }
    
        public Boolean Interrupted { get; }
    
        public Byte RequestId { get; }
    
        public Boolean FirstFrameAfterPowerup { get; }
    
        public Boolean DataVolatile { get; }
    
        public Byte BootCount { get; }
    
        public UInt32 SequenceNumber { get; }
    
        public UInt32 Timestamp { get; }
    
        public UInt16 NumberOfValidFrames { get; }
    
        public Byte Record { get; }

        #endregion //Properties

        public static IReadOnlyList<byte> ToBytes(Boolean lastAvailableRecord, Boolean recordToFollow, Boolean interrupted, Byte requestId, Boolean firstFrameAfterPowerup, Boolean dataVolatile, Byte bootCount, UInt32 sequenceNumber, UInt32 timestamp, UInt16 numberOfValidFrames, Byte record)
        {
            var response = new List<byte>();
            response.AddRange(((int) CmdId).ToBigEndianBytes(1));
            // Thirteen is the size of everything after the id and length bytes: 1 + 1 + 4 + 4 + 2
            // + 1.
            ushort length = 13;
            response.AddRange(length.ToBigEndianBytes(2));
            var value = (byte)0;
            if (lastAvailableRecord) { value |= 0x01; }
            if (recordToFollow) { value |= 0x02; }
            if (interrupted) { value |= 0x04; }
            // Bits 3 to 7 hold the request id; requestId 2 with recordToFollow set gives 0x02 |
            // 0x10 = 0x12.
            value |= (byte)(requestId << 3);
            response.Add(value);
            value = (byte)0;
            if (firstFrameAfterPowerup) { value |= 0x01; }
            if (dataVolatile) { value |= 0x02; }
            // Bits 2 to 6 hold the boot count; bootCount 1 with firstFrameAfterPowerup set gives
            // 0x01 | 0x04 = 0x05.
            value |= (byte)(bootCount << 2);
            response.Add(value);
            response.AddRange(sequenceNumber.ToBigEndianBytes(4));
            response.AddRange(timestamp.ToBigEndianBytes(4));
            response.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
            response.Add(record);
            if (response.Count < 3) response.AddRange(new byte[3 - response.Count]);
            return response;
        }
    
        public static (UInt16, Boolean, Boolean, Boolean, Byte, Boolean, Boolean, (Byte, UInt32, UInt32, UInt16, Byte) ) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Three bytes are the minimum, and later fields default to false or zero when the
            // input stops short of them, so partial frames still produce a result.
            if (bytes.Count < 3) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsSystemShortPeriodModalityV1");
            if (bytes.Array[bytes.Offset] != 0xF3) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            var length = bytes.GetUInt16(1, true);
            var lastAvailableRecord = ((bytes.Count >= 4) && (bytes.Array[bytes.Offset + 3] & 0x01) != 0);
            var recordToFollow = ((bytes.Count >= 4) && (bytes.Array[bytes.Offset + 3] & 0x02) != 0);
            var interrupted = ((bytes.Count >= 4) && (bytes.Array[bytes.Offset + 3] & 0x04) != 0);
            // Shifting the top five bits down gives 0 to 31; the byte 0x12 yields request id 2.
            Byte requestId = (bytes.Count < 4) ? (Byte)0 : (Byte)((bytes.Array[bytes.Offset + 3] & 0xF8) >> 3);
            var firstFrameAfterPowerup = ((bytes.Count >= 5) && (bytes.Array[bytes.Offset + 4] & 0x01) != 0);
            var dataVolatile = ((bytes.Count >= 5) && (bytes.Array[bytes.Offset + 4] & 0x02) != 0);
            // Bits 2 to 6 are kept, giving 0 to 31, and bit 7 has no effect on the result.
            Byte bootCount = (bytes.Count < 5) ? (Byte)0 : (Byte)((bytes.Array[bytes.Offset + 4] & 0x7C) >> 2);
            // Offsets are fixed and independent of the length header; the four-byte value at
            // offset 5 ends at offset 8, so at least 9 bytes are needed.
            uint sequenceNumber = bytes.Count < 9 ? 0 : bytes.GetUInt32(5, true);
            uint timestamp = bytes.Count < 13 ? 0 : bytes.GetUInt32(9, true);
            ushort numberOfValidFrames = bytes.Count < 15 ? (ushort)0 : bytes.GetUInt16(13, true);
            byte record = bytes.Count < 16 ? (byte)0 : bytes.Array[bytes.Offset + 15];
            // Bytes consumed are the declared length plus the three header bytes. With length 13
            // and 18 input bytes, 2 are returned, and with 16 or fewer the shared empty array is
            // used.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, (bootCount, sequenceNumber, timestamp, numberOfValidFrames, record));
        }
    
        public override String ToString()
        {
            var builder = new StringBuilder("MmsSystemShortPeriodModalityV1(");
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
            builder.Append($", Record: {Record}");
            // The byte count and hex dump show the exact stored slice next to the decoded values.
            builder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            builder.Append(")");
            return builder.ToString();
        }
    
        /// <summary>Gets the byte representation of the frame</summary>
        /// <returns>A list of bytes representing the frame</returns>
        public IReadOnlyList<byte> GetBytes()
        {
            // Gives back the constructor's slice of the input rather than re-encoding the
            // properties.
            return _rawBytes;
        }
    }
}
