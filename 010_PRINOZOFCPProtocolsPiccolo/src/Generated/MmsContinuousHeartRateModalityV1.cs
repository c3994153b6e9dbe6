/*
 * Parses and builds a heart-rate modality message. Byte 0 is the command id 3, bytes 1 and 2 hold
 * a big-endian length that counts the bytes after this 3-byte header, and bytes 3 and 4 are
 * bitfields. Bytes 5 to 8 hold a sequence number, bytes 9 to 12 a timestamp, bytes 13 and 14 a
 * valid-frame count, and 2-byte heart-rate frames follow from byte 15. FromBytes reads one message
 * from the front of a buffer and returns the bytes after it through remainingBytes, so several
 * messages can be read in sequence. The constructor wraps FromBytes, trims its stored raw segment
 * to the consumed part and range-checks fields. ToBytes writes the same layout from values,
 * delegating each frame to MmsContinuousHeartRateModalityV1Frame.ToBytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [DebuggerDisplay("Length: {Length}, LastAvailableRecord: {LastAvailableRecord}, RecordToFollow: {RecordToFollow}, Interrupted: {Interrupted}, RequestId: {RequestId}, FirstFrameAfterPowerup: {FirstFrameAfterPowerup}, DataVolatile: {DataVolatile}, BootCount: {BootCount}, SequenceNumber: {SequenceNumber}, Timestamp: {Timestamp}, NumberOfValidFrames: {NumberOfValidFrames}", Name = "MmsContinuousHeartRateModalityV1")]
    internal class MmsContinuousHeartRateModalityV1
        : IMmsContinuousHeartRateModalityV1
        , IMmsBaseModalityV1
    {
        /// <summary>
        /// Holds only the bytes of this one message, trimmed by the constructor, and GetBytes
        /// returns it unchanged.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public MmsContinuousHeartRateModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var parsed = FromBytes(rawBytes, out remainingBytes);

            // When bytes follow this message, the stored segment is cut to the consumed length,
            // taken as the distance between the remainder's offset and the input's offset. For
            // example, 30 input bytes with Length 20 consume 23 bytes, so _rawBytes covers 23
            // bytes and the remainder covers 7.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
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
            // RequestId and BootCount each come from a 5-bit field, so their allowed range is 0 to
            // 0x1F. The other checks span their type's full range.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, nameof(RequestId), (byte)0, (byte)0x1F);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), (byte)0, (byte)0x1F);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, nameof(SequenceNumber), 0u, 0xffffffff);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, nameof(Timestamp), 0u, 0xffffffff);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, nameof(NumberOfValidFrames), (ushort)0, (ushort)0xffff);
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
        public IReadOnlyList<IMmsContinuousHeartRateModalityV1Frame> Frame { get; }

        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<IMmsContinuousHeartRateModalityV1Frame> frame)
        {
            var bytes = new List<byte>();

            // Command id 3 goes first, as a single byte; FromBytes rejects any other value in this
            // position.
            bytes.AddRange(3.ToBigEndianBytes(1));

            // The length covers the 12 fixed bytes after the 3-byte header plus 2 bytes per frame.
            // For example, 4 frames give 12 + 8 = 20, so the whole message is 23 bytes. The value
            // is cast to ushort.
            var lengthVar = (ushort)(12 + frame.Count * 2);
            bytes.AddRange(lengthVar.ToBigEndianBytes(2));

            var bitfieldVar = 0;
            if (lastAvailableRecord)
            {
                bitfieldVar |= 0x01;
            }

            if (recordToFollow)
            {
                bitfieldVar |= 0x02;
            }

            if (interrupted)
            {
                bitfieldVar |= 0x04;
            }

            // RequestId fills bits 3 to 7 above the three flags. Bits shifted past bit 7 are
            // dropped by the byte cast below, so only values up to 0x1F survive intact.
            bitfieldVar |= requestId << 3;

            bytes.Add((byte)bitfieldVar);

            bitfieldVar = 0;
            if (firstFrameAfterPowerup)
            {
                bitfieldVar |= 0x01;
            }

            if (dataVolatile)
            {
                bitfieldVar |= 0x02;
            }

            // BootCount is shifted to start at bit 2; FromBytes reads back only bits 2 to 6
            // through the mask 0x7C.
            bitfieldVar |= bootCount << 2;

            bytes.Add((byte)bitfieldVar);

            bytes.AddRange(sequenceNumber.ToBigEndianBytes(4));

            bytes.AddRange(timestamp.ToBigEndianBytes(4));

            bytes.AddRange(numberOfValidFrames.ToBigEndianBytes(2));

            // Each frame adds exactly 2 bytes, which matches the 2-per-frame term in the length
            // field above.
            foreach (var item in frame)
            {
                bytes.AddRange(MmsContinuousHeartRateModalityV1Frame.ToBytes(item.HeartRate, item.LowConfidence, item.Immature));
            }

            if (bytes.Count < (3))
            {
                bytes.AddRange(new byte[(3) - bytes.Count]);
            }

            return bytes;
        }

        public static (ushort Length, bool LastAvailableRecord, bool RecordToFollow, bool Interrupted, byte RequestId, bool FirstFrameAfterPowerup, bool DataVolatile, byte BootCount, uint SequenceNumber, uint Timestamp, ushort NumberOfValidFrames, IReadOnlyList<IMmsContinuousHeartRateModalityV1Frame> Frame) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Three bytes are the least that holds the command id and the length; any shorter
            // input throws before any field is read.
            if (bytes.Count < 3)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for MmsContinuousHeartRateModalityV1");
            }

            // A mismatched first byte throws PiccoloProtocolCommandException rather than
            // ArgumentOutOfRangeException, which keeps a wrong message type distinct from a short
            // buffer.
            if (bytes.Array[bytes.Offset] != 3)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            var lengthVar = bytes.GetUInt16(1, isBigEndian: true);


            // Every field after the header is guarded by the buffer's size. A truncated message
            // parses with false or 0 for the fields it lacks instead of throwing; for example, a
            // 4-byte buffer yields the byte-3 flags and RequestId but zero for all later fields.
            var lastAvailableRecordVar = bytes.Count >= 4 && ((bytes.Array[bytes.Offset + 3] & 0x01) != 0);

            var recordToFollowVar = bytes.Count >= 4 && ((bytes.Array[bytes.Offset + 3] & 0x02) != 0);

            var interruptedVar = bytes.Count >= 4 && ((bytes.Array[bytes.Offset + 3] & 0x04) != 0);

            var requestIdVar = (byte)(bytes.Count < 4 ? 0 : (byte)((bytes.Array[bytes.Offset + 3] & 0xF8) >> 3));

            var firstFrameAfterPowerupVar = bytes.Count >= 5 && ((bytes.Array[bytes.Offset + 4] & 0x01) != 0);

            var dataVolatileVar = bytes.Count >= 5 && ((bytes.Array[bytes.Offset + 4] & 0x02) != 0);

            var bootCountVar = (byte)(bytes.Count < 5 ? 0 : (byte)((bytes.Array[bytes.Offset + 4] & 0x7C) >> 2));

            var sequenceNumberVar = bytes.Count < 9 ? (uint)0 : bytes.GetUInt32(5, isBigEndian: true);

            var timestampVar = bytes.Count < 13 ? (uint)0 : bytes.GetUInt32(9, isBigEndian: true);

            var numberOfValidFramesVar = bytes.Count < 15 ? (ushort)0 : bytes.GetUInt16(13, isBigEndian: true);

            // Frame bytes are the smaller of what the length field promises and what the buffer
            // holds after byte 15. For example, Length 20 with 30 bytes gives min(8, 15) = 8
            // bytes, that is 4 frames; zero or less gives an empty frame list.
            var calculatedFrameLength = Math.Min(lengthVar - 12, bytes.Count - 15);
            var frameVar = MmsContinuousHeartRateModalityV1Frame.ArrayFromBytes(calculatedFrameLength <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, calculatedFrameLength));

            // The remainder starts after the Length + 3 bytes of this message and is empty when
            // nothing follows, which the constructor uses to decide whether to trim.
            remainingBytes = bytes.Count > (lengthVar + 3) ? bytes.Skip(lengthVar + 3) : PiccoloProtocolExtensions.EmptyByteArray;

            return (lengthVar, lastAvailableRecordVar, recordToFollowVar, interruptedVar, requestIdVar, firstFrameAfterPowerupVar, dataVolatileVar, bootCountVar, sequenceNumberVar, timestampVar, numberOfValidFramesVar, frameVar);
        }

        /// <inheritdoc cref="object.ToString" />>
        public override string ToString()
        {
            return ToString(true);
        }

        /// <inheritdoc cref="IMmsContinuousHeartRateModalityV1.ToString(bool)" />>
        public string ToString(bool includeFrames)
        {
            var text = new StringBuilder("MmsContinuousHeartRateModalityV1(");

            text.Append($"Length: {Length}");

            text.Append($", LastAvailableRecord: {LastAvailableRecord}");

            text.Append($", RecordToFollow: {RecordToFollow}");

            text.Append($", Interrupted: {Interrupted}");

            text.Append($", RequestId: {RequestId}");

            text.Append($", FirstFrameAfterPowerup: {FirstFrameAfterPowerup}");

            text.Append($", DataVolatile: {DataVolatile}");

            text.Append($", BootCount: {BootCount}");

            text.Append($", SequenceNumber: {SequenceNumber}");

            text.Append($", Timestamp: {Timestamp}");

            text.Append($", NumberOfValidFrames: {NumberOfValidFrames}");

            if (includeFrames)
            {
                // Each frame is written on its own line as its index followed by its own ToString.
                text.AppendLine($", Frame: {Frame.Count}");
                for (var idx = 0; idx < Frame.Count; idx++)
                {
                    text.Append($"[{idx}]: ");
                    text.AppendLine(Frame[idx].ToString());
                }
            }

            text.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");

            text.Append(")");

            return text.ToString();
        }

        /// <inheritdoc cref="IMmsBaseModalityV1.GetBytes" />>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// The modality identifier for this message type, kept as a static property, separate from
        /// the literal 3 that FromBytes checks.
        /// </summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.ContinuousHeartRate;
    }
}
