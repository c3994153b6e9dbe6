/*
 * Decodes and encodes one input-levels short-period modality record. The record is laid out as a
 * command byte, a two-byte length counting the bytes after it, two flag bytes holding booleans
 * plus five-bit request id and boot count, a sequence number, a timestamp, a valid-frame count and
 * raw frame bytes. The constructor passes its segment to FromBytes, keeps only this record's slice
 * for GetBytes and ToString, and returns what follows through remainingBytes so a caller can walk
 * a buffer record by record. ToBytes writes the same layout from separate values. Frame bytes and
 * the kept slice are ArraySegment views on the caller's array, not copies.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class MmsInputLevelsShortPeriodModalityV1 : IMmsInputLevelsShortPeriodModalityV1
    {
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.InputLevelsShortPeriod;

        /// <summary>
        /// This record's bytes inside the caller's array, as received; GetBytes returns them and
        /// ToString dumps them in hex.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public MmsInputLevelsShortPeriodModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (ushort length, bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, (byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)) = FromBytes(rawBytes, out remainingBytes);

            // The record ends where the remainder starts. A 40-byte segment with length 32 leaves
            // 5 bytes at offset 35, so the slice is the first 35 bytes. With nothing left over,
            // the whole input is kept, even when it is shorter than length plus 3.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            Length = length;
            LastAvailableRecord = lastAvailableRecord;
            RecordToFollow = recordToFollow;
            Interrupted = interrupted;
            RequestId = requestId;
            FirstFrameAfterPowerup = firstFrameAfterPowerup;
            DataVolatile = dataVolatile;

            BootCount = bootCount;
            SequenceNumber = sequenceNumber;
            Timestamp = timestamp;
            NumberOfValidFrames = numberOfValidFrames;
            FrameBytes = frameBytes;

            // Request id and boot count are five-bit fields, hence the upper bound of 31.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, nameof(RequestId), (byte)0, (byte)((1 << 5) - 1));
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), (byte)0, (byte)((1 << 5) - 1));
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, nameof(SequenceNumber), 0u, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, nameof(Timestamp), 0u, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, nameof(NumberOfValidFrames), (ushort)0, ushort.MaxValue);
        }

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
        /// Builds a complete record without range checks, so requestId and bootCount must fit in
        /// five bits; a wider value spills past its field.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)
        {
            var rawBytes = new List<byte>();

            rawBytes.AddRange(((int)CmdId).ToBigEndianBytes(1));

            // Length counts the twelve fixed bytes after the header plus the frames: 20 frame
            // bytes give 32, making a 35-byte record.
            var length = (ushort)(1 + 8 + 1 + 2 + frameBytes.Count);

            rawBytes.AddRange(length.ToBigEndianBytes(2));
            // First flag byte: bits 0 to 2 hold the three booleans and requestId fills bits 3 to
            // 7.
            var b = (byte)0;
            if (lastAvailableRecord) { b |= (1 << 0); }
            if (recordToFollow) { b |= (1 << 1); }
            if (interrupted) { b |= (1 << 2); }
            b |= (byte)(requestId << 3);
            rawBytes.Add(b);
            // Second flag byte: bits 0 and 1 hold the booleans and bootCount fills bits 2 to 6.
            b = 0;
            if (firstFrameAfterPowerup) { b |= (1 << 0); }
            if (dataVolatile) { b |= (1 << 1); }
            b |= (byte)(bootCount << 2);
            rawBytes.Add(b);
            rawBytes.AddRange(sequenceNumber.ToBigEndianBytes(4));
            rawBytes.AddRange(timestamp.ToBigEndianBytes(4));
            rawBytes.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
            rawBytes.AddRange(frameBytes);

            if (rawBytes.Count < 3) { rawBytes.AddRange(new byte[3 - rawBytes.Count]); }
            return rawBytes;
        }

        /// <summary>
        /// Reads one record from the start of the segment. Fields whose bytes lie past the
        /// segment's end come back as false or zero instead of failing, so a truncated record still
        /// parses.
        /// </summary>
        public static (ushort length, bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, (byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 3) { throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsInputLevelsShortPeriodModalityV1"); }

            if (bytes.Array[bytes.Offset] != (byte)CmdId) { throw new PiccoloProtocolCommandException("Unexpected cmdId value"); }

            ushort length = bytes.GetUInt16(1);
            var lastAvailableRecord = bytes.Count >= 4 && ((bytes.Array[bytes.Offset + 3] & (1 << 0)) != 0);
            var recordToFollow = bytes.Count >= 4 && ((bytes.Array[bytes.Offset + 3] & (1 << 1)) != 0);
            var interrupted = bytes.Count >= 4 && ((bytes.Array[bytes.Offset + 3] & (1 << 2)) != 0);
            // 0xF8 keeps bits 3 to 7. For a byte of 0x2D the low bits make LastAvailableRecord and
            // Interrupted true, and 0x28 shifted right by 3 gives request id 5.
            var requestId = (bytes.Count < 4) ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 3] & 0xF8) >> 3);
            var firstFrameAfterPowerup = bytes.Count >= 5 && ((bytes.Array[bytes.Offset + 4] & (1 << 0)) != 0);
            var dataVolatile = bytes.Count >= 5 && ((bytes.Array[bytes.Offset + 4] & (1 << 1)) != 0);
            // 0x7C keeps bits 2 to 6 and drops bit 7. For 0x15, FirstFrameAfterPowerup is true and
            // 0x14 shifted right by 2 gives boot count 5.
            var bootCount = (bytes.Count < 5) ? (byte)0 : (byte)((bytes.Array[bytes.Offset + 4] & 0x7C) >> 2);
            uint sequenceNumber = (bytes.Count < 9) ? 0u : bytes.GetUInt32(5);
            uint timestamp = (bytes.Count < 13) ? 0u : bytes.GetUInt32(9);
            ushort numberOfValidFrames = (bytes.Count < 15) ? (ushort)0 : bytes.GetUInt16(13);
            // The frame count is the declared length minus the twelve fixed bytes after the
            // header, read from offset fifteen and cut at the segment's end. A length of 32 gives
            // 20 frame bytes at offsets 15 to 34.
            var frameCount = Math.Min(length - 12, bytes.Count - 15);
            // A zero or negative count, from a length under 13 or a segment of 15 bytes or fewer,
            // yields the shared empty array.
            var frameBytes = (frameCount <= 0) ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, frameCount);

            // A record spans length plus 3 bytes, and only a strictly longer segment leaves a
            // remainder: 40 bytes with length 32 leave 5, while 35 or fewer leave nothing.
            remainingBytes = (bytes.Count > length + 3) ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, (bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes));
        }

        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// With includeFrames false the per-byte frame listing is skipped, but the frames still
        /// appear inside the raw hex dump appended at the end.
        /// </summary>
        public string ToString(bool includeFrames)
        {
            var sb = new StringBuilder("MmsInputLevelsShortPeriodModalityV1(");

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
                sb.Append($", FrameBytes: {FrameBytes.Count}");
                for (var i = 0; i < FrameBytes.Count; i++) { sb.Append(" 0x" + FrameBytes[i].ToString("X2")); }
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
