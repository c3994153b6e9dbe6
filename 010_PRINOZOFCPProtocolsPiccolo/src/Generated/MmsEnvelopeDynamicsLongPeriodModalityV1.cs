/*
 * Parses and builds an envelope-dynamics long-period modality message with the same header as the
 * heart-rate modality. The layout is: command id 216 in byte 0, a big-endian length counting the
 * bytes after the first 3, two bitfield bytes, a 4-byte sequence number, a 4-byte timestamp and a
 * 2-byte valid-frame count. Unlike the heart-rate variant, the payload from byte 15 onward is kept
 * as raw bytes in FrameBytes and is not decoded into frames. FromBytes reads one message and
 * returns the bytes that follow through remainingBytes, so messages can be read one after another.
 * The constructor wraps FromBytes, trims the stored raw segment and range-checks fields, and
 * ToBytes writes the same layout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [DebuggerDisplay("Length: {Length}, LastAvailableRecord: {LastAvailableRecord}, RecordToFollow: {RecordToFollow}, Interrupted: {Interrupted}, RequestId: {RequestId}, FirstFrameAfterPowerup: {FirstFrameAfterPowerup}, DataVolatile: {DataVolatile}, BootCount: {BootCount}, SequenceNumber: {SequenceNumber}, Timestamp: {Timestamp}, NumberOfValidFrames: {NumberOfValidFrames}", Name = "MmsEnvelopeDynamicsLongPeriodModalityV1")]
    internal class MmsEnvelopeDynamicsLongPeriodModalityV1
        : IMmsEnvelopeDynamicsLongPeriodModalityV1
        , IMmsBaseModalityV1
    {
        /// <summary>
        /// Holds only the bytes of this message once the constructor has trimmed off any bytes that
        /// follow; GetBytes returns it.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public MmsEnvelopeDynamicsLongPeriodModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var parsed = FromBytes(rawBytes, out remainingBytes);

            // The consumed length is the remainder's offset minus the input's offset. For example,
            // 40 input bytes with Length 25 consume 28 bytes, leaving 12 for the next message.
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
            // FrameBytes is a view into the input array, not a copy, so it reflects later changes
            // to that array.
            FrameBytes = parsed.FrameBytes;
            // RequestId and BootCount are 5-bit fields, so 0 to 0x1F is their valid range.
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
        public IReadOnlyList<byte> FrameBytes { get; }

        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)
        {
            var bytes = new List<byte>();

            // Command id 216 is written as a single byte; FromBytes compares byte 0 against the
            // same value.
            bytes.AddRange(216.ToBigEndianBytes(1));

            // The length counts the 12 fixed bytes after the 3-byte header plus the raw payload.
            // For example, a 10-byte payload gives 22, so the whole message is 25 bytes.
            // NumberOfValidFrames is written separately and is not derived from the payload size.
            var lengthVar = (ushort)(12 + frameBytes.Count);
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

            // RequestId takes bits 3 to 7, above the three flag bits; the byte cast below keeps
            // only the low 8 bits.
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

            // BootCount starts at bit 2 next to the two flags; FromBytes reads it back with the
            // mask 0x7C, which covers bits 2 to 6.
            bitfieldVar |= bootCount << 2;

            bytes.Add((byte)bitfieldVar);

            bytes.AddRange(sequenceNumber.ToBigEndianBytes(4));

            bytes.AddRange(timestamp.ToBigEndianBytes(4));

            bytes.AddRange(numberOfValidFrames.ToBigEndianBytes(2));

            // The payload is copied as is, so its structure is defined by whoever built it.
            bytes.AddRange(frameBytes);

            if (bytes.Count < (3))
            {
                bytes.AddRange(new byte[(3) - bytes.Count]);
            }

            return bytes;
        }

        public static (ushort Length, bool LastAvailableRecord, bool RecordToFollow, bool Interrupted, byte RequestId, bool FirstFrameAfterPowerup, bool DataVolatile, byte BootCount, uint SequenceNumber, uint Timestamp, ushort NumberOfValidFrames, IReadOnlyList<byte> FrameBytes) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // A buffer too short for the command id and the length throws before any field is
            // read.
            if (bytes.Count < 3)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for MmsEnvelopeDynamicsLongPeriodModalityV1");
            }

            // Any other command id throws PiccoloProtocolCommandException, which tells a wrong
            // message type apart from a short buffer.
            if (bytes.Array[bytes.Offset] != 216)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            var lengthVar = bytes.GetUInt16(1, isBigEndian: true);


            // Each later field is read only if the buffer reaches it and otherwise defaults to
            // false or 0, so truncated input parses partially instead of throwing.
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
            // The payload length is the smaller of Length - 12 and the bytes present after offset
            // 15. For example, Length 22 with only 20 bytes gives min(10, 5) = 5; a result of zero
            // or less yields an empty payload.
            var calculatedFrameBytesLength = Math.Min(lengthVar - 12, bytes.Count - 15);
            var frameBytesVar = calculatedFrameBytesLength <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, calculatedFrameBytesLength);

            // Bytes after the Length + 3 bytes of this message become the remainder; when nothing
            // follows, the remainder is empty.
            remainingBytes = bytes.Count > (lengthVar + 3) ? bytes.Skip(lengthVar + 3) : PiccoloProtocolExtensions.EmptyByteArray;

            return (lengthVar, lastAvailableRecordVar, recordToFollowVar, interruptedVar, requestIdVar, firstFrameAfterPowerupVar, dataVolatileVar, bootCountVar, sequenceNumberVar, timestampVar, numberOfValidFramesVar, frameBytesVar);
        }

        /// <inheritdoc cref="object.ToString" />>
        public override string ToString()
        {
            return ToString(true);
        }

        /// <inheritdoc cref="IMmsEnvelopeDynamicsLongPeriodModalityV1.ToString(bool)" />>
        public string ToString(bool includeFrames)
        {
            var text = new StringBuilder("MmsEnvelopeDynamicsLongPeriodModalityV1(");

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
                // With includeFrames, the payload count is printed and then each payload byte as "
                // 0x" plus two hex digits.
                text.Append($", FrameBytes: {FrameBytes.Count}");
                for (var idx = 0; idx < FrameBytes.Count; idx++)
                {
                    text.Append(" 0x" + FrameBytes[idx].ToString("X2"));
                }
            }

            // The raw message bytes are always appended as hex, whether or not frames are
            // included.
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
        /// the literal 216 checked in FromBytes.
        /// </summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.EnvelopeDynamicsLongPeriod;
    }
}
