/*
 * Reads and writes one feedback-canceller short-period record. The record layout is a one-byte
 * modality identifier, a two-byte length, two packed flag bytes, a sequence number, a timestamp, a
 * valid-frame count and a run of frame bytes. The constructor passes the caller's segment to
 * FromBytes and keeps only the bytes that record used. It then copies the decoded tuple into
 * read-only properties and range-checks the two 5-bit fields. ToBytes emits the same layout in the
 * other direction. The out remainder lets a caller decode several records from one buffer by
 * passing each remainder to the next constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Instances do not change after construction. _rawBytes and, when non-empty, FrameBytes are
    /// ArraySegment views over the array the caller passed in, so later writes to that array show
    /// through them.
    /// </summary>
    internal class MmsFeedbackCancellerShortPeriodModalityV1 : IMmsFeedbackCancellerShortPeriodModalityV1
    {
        public MmsFeedbackCancellerShortPeriodModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // FromBytes throws in three cases: fewer than 3 bytes, a wrong first byte, or a length
            // field that promises frames the buffer does not hold. The constructor lets these
            // exceptions propagate.
            var mmsFeedbackCancellerShortPeriod = FromBytes(rawBytes, out remainingBytes);
            // The remainder's Offset only marks the end of this record when bytes actually follow.
            // For example, input at offset 0 with a remainder at offset 17 keeps 17 bytes. With no
            // remainder the shared empty array is returned, its Offset says nothing about
            // rawBytes, and the whole input is kept.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
            Length = mmsFeedbackCancellerShortPeriod.length;
            LastAvailableRecord = mmsFeedbackCancellerShortPeriod.lastAvailableRecord;
            RecordToFollow = mmsFeedbackCancellerShortPeriod.recordToFollow;
            Interrupted = mmsFeedbackCancellerShortPeriod.interrupted;
            RequestId = mmsFeedbackCancellerShortPeriod.requestId;
            FirstFrameAfterPowerup = mmsFeedbackCancellerShortPeriod.firstFrameAfterPowerup;
            DataVolatile = mmsFeedbackCancellerShortPeriod.dataVolatile;
            BootCount = mmsFeedbackCancellerShortPeriod.bootCount;
            SequenceNumber = mmsFeedbackCancellerShortPeriod.sequenceNumber;
            Timestamp = mmsFeedbackCancellerShortPeriod.timestamp;
            NumberOfValidFrames = mmsFeedbackCancellerShortPeriod.numberOfValidFrames;
            FrameBytes = mmsFeedbackCancellerShortPeriod.frameBytes;
            
            // RequestId and BootCount each share a byte with flag bits. They get five bits there
            // (bits 3-7 and bits 2-6), hence the 0..31 range.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, nameof(RequestId), (byte)0, (byte)31);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), (byte)0, (byte)31);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, nameof(SequenceNumber), 0x00000000U, 0xFFFFFFFFU);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, nameof(Timestamp), 0x00000000U, 0xFFFFFFFFU);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, nameof(NumberOfValidFrames), (ushort)0, (ushort)0xFFFF);
        }
        
        /// <summary>
        /// Length is the raw length field. It counts the 12 fixed bytes that follow it plus the
        /// frame bytes, and excludes the 3-byte identifier and length header.
        /// </summary>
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
        

        /// <summary>
        /// Builds the wire form from field values. The length field is not a parameter but is
        /// derived from frameBytes. For example, 4 frame bytes give a length of 16 and a 19-byte
        /// result.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)
        {
            
            var bytes = new List<byte>();
            bytes.AddRange(((int)ModalityIdentifiers.FeedbackCancellerShortPeriod).ToBigEndianBytes(1));
            
            // The 12 covers two flag bytes, the 4-byte sequence number, the 4-byte timestamp and
            // the 2-byte frame count.
            var fieldContentLength = (ushort)(12 + frameBytes.Count);
            bytes.AddRange(fieldContentLength.ToBigEndianBytes(2));
            
            // The first flag byte holds the three record flags in bits 0-2 and the request id from
            // bit 3 up. For example, lastAvailableRecord and interrupted set with requestId 5 give
            // 1 | 4 | 40 = 45 (0x2D). The byte cast drops any request-id bits shifted past bit 7.
            var b = 0x00;
            b = lastAvailableRecord ? b | (1 << 0) : b;
            b = recordToFollow ? b | (1 << 1) : b;
            b = interrupted ? b | (1 << 2) : b;
            b = (byte)(b | (requestId << 3));
            bytes.Add((byte)b);
            
            // Restarts the accumulator for the second flag byte, which holds the power-up flag in
            // bit 0, the volatile flag in bit 1 and bootCount from bit 2. FromBytes reads
            // bootCount back through mask 0x7C, i.e. bits 2-6 only.
            b = 0;
            b = firstFrameAfterPowerup ? b | (1 << 0) : b;
            b = dataVolatile ? b | (1 << 1) : b;
            b = (byte)(b | (bootCount << 2));
            bytes.Add((byte)b);
            
            // The fixed fields are written in the order sequence number, timestamp, frame count.
            // This places the first frame byte at position 15, where FromBytes starts its
            // FrameBytes segment.
            bytes.AddRange(sequenceNumber.ToBigEndianBytes(4));
            bytes.AddRange(timestamp.ToBigEndianBytes(4));
            bytes.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
            bytes.AddRange(frameBytes);

            // This ensures that we send a minimum length, so we don't mix up queueing, a response will have at least 3 bytes
            if (bytes.Count < 3)
                bytes.AddRange(new byte[3 - bytes.Count]);
            return bytes;
        }

        /// <summary>
        /// Decodes one record at the start of bytes and sets remainingBytes to whatever follows it.
        /// Only 3 bytes are mandatory. Each later field is read only when the buffer reaches past
        /// it, otherwise it stays 0 or false. For example, a 9-byte buffer yields flags, boot count
        /// and sequence number, but timestamp 0 and frame count 0.
        /// </summary>
        public static (ushort length,
            bool lastAvailableRecord,
            bool recordToFollow,
            bool interrupted,
            byte requestId,
            bool firstFrameAfterPowerup,
            bool dataVolatile,
            byte bootCount,
            uint sequenceNumber,
            uint timestamp,
            ushort numberOfValidFrames,
            IReadOnlyList<byte> frameBytes) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 3)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsFeedbackCancellerShortPeriodModalityV1");
            // The identifier is compared before anything else is decoded. A record of another
            // modality fails here with PiccoloProtocolCommandException, not with a length error.
            if (bytes.Array[bytes.Offset] != (byte) ModalityIdentifiers.FeedbackCancellerShortPeriod)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            
            // The length sits at positions 1-2 of the segment. Every later position is relative to
            // bytes.Offset, not to index 0 of the underlying array.
            var length = bytes.GetUInt16(1, true);
            
            var lastAvailableRecord = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & (1 << 0)) != 0;
            var recordToFollow = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & (1 << 1)) != 0;
            var interrupted = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & (1 << 2)) != 0;
            // Masks off the three flag bits with 0xF8 and shifts right by 3, which undoes the
            // packing done in ToBytes.
            var requestId = bytes.Count < 4 ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 3] & 0xf8) >> 3);
            var firstFrameAfterPowerup = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & (1 << 0)) != 0;
            var dataVolatile = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & (1 << 1)) != 0;
            var bootCount = bytes.Count < 5 ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 4] & 0x7c) >> 2);
            var sequenceNumber = bytes.Count < 9 ? 0U : bytes.GetUInt32(5, true);
            var timestamp = bytes.Count < 13 ? 0U : bytes.GetUInt32(9, true);
            var numberOfValidFrames = bytes.Count < 15 ? (ushort)0 : bytes.GetUInt16(13, true);
            
            // This check applies only when the length promises frames, e.g. length 14 needs at
            // least 17 bytes. A length of 12 or less passes even in a buffer too short for the
            // fixed fields, which then decode as 0 or false.
            if (length > 12 && bytes.Count < length + 3)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains fewer bytes than the length field of MmsFeedbackCancellerShortPeriodModalityV1 specifies");
            // The payload starts after the 15 bytes of header and fixed fields and spans length -
            // 12 bytes; this is taken from the length field, not from the buffer size, so a buffer
            // shorter than the stated length is rejected.
            var frameBytes = length - 12 > 0
                ? new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, length - 12)
                : PiccoloProtocolExtensions.EmptyByteArray;
            
            // The record ends after the 3-byte header plus length bytes. For example, length 14 in
            // a 20-byte buffer leaves 3 bytes starting at position 17. If nothing lies past that
            // point, the empty array is returned.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length,
                lastAvailableRecord,
                recordToFollow,
                interrupted,
                requestId,
                firstFrameAfterPowerup,
                dataVolatile,
                bootCount,
                sequenceNumber,
                timestamp,
                numberOfValidFrames,
                frameBytes);
        }
        
        public override string ToString()
        {
            return ToString(true);
        }
        
        /// <summary>
        /// includeFrames only toggles the per-byte listing of FrameBytes. The consumed raw bytes
        /// are appended as hex in every case.
        /// </summary>
        public string ToString(bool includeFrames)
        {
            var strBuilder = new StringBuilder($"MmsFeedbackCancellerShortPeriodModalityV1(");
            strBuilder.Append($"Length: {Length}");
            strBuilder.Append($", LastAvailableRecord: {LastAvailableRecord}");
            strBuilder.Append($", RecordToFollow: {RecordToFollow}");
            strBuilder.Append($", Interrupted: {Interrupted}");
            strBuilder.Append($", RequestId: {RequestId}");
            strBuilder.Append($", FirstFrameAfterPowerup: {FirstFrameAfterPowerup}");
            strBuilder.Append($", DataVolatile: {DataVolatile}");
            strBuilder.Append($", BootCount: {BootCount}");
            strBuilder.Append($", SequenceNumber: {SequenceNumber}");
            strBuilder.Append($", Timestamp: {Timestamp}");
            strBuilder.Append($", NumberOfValidFrames: {NumberOfValidFrames}");
            
            if (includeFrames)
            {
                strBuilder.Append($", FrameBytes: {FrameBytes.Count}");
                for (var _ = 0; _ < FrameBytes.Count; _++)
                    strBuilder.Append(" 0x" + FrameBytes[_].ToString("X2"));
            }
            
            strBuilder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            strBuilder.Append(")");
            return strBuilder.ToString();
        }
        
        /// <summary>
        /// Returns the slice the constructor kept, not a fresh ToBytes encoding, so it reflects
        /// exactly the bytes that were received.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        
        /// <summary>
        /// A view limited to this record's bytes within the caller's array, set once in the
        /// constructor.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
        /// <summary>
        /// The identifier that FromBytes requires as the first byte and ToBytes writes there.
        /// </summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.FeedbackCancellerShortPeriod;
    }
}
