/*
 * Decodes and encodes one length-prefixed record whose leading byte must be 233, carrying two
 * bit-packed flag bytes, a sequence number, a timestamp, a valid-frame count and a trailing run of
 * frame bytes. The constructor calls the static FromBytes, stores the returned tuple in read-only
 * properties and keeps a segment covering only the bytes it consumed, which GetBytes and ToString
 * expose. ToBytes rebuilds the same big-endian layout from individual values. Because FromBytes
 * reports the bytes left after the record, a buffer holding several records can be parsed by
 * feeding each remainder into the next constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using System.Text;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class MmsMultiChannelExpansionAndCompressionOutputLimitingGainUponTriggerModalityV1 : IMmsMultiChannelExpansionAndCompressionOutputLimitingGainUponTriggerModalityV1, IMmsBaseModalityV1
    {
        /// <summary>
        /// Only the identifier and two-byte length are mandatory; shorter input is rejected, and
        /// every later field is read only if the buffer extends that far.
        /// </summary>
        private const int MinimumLength = 3;
        /// <summary>
        /// Spans precisely the parsed record inside the caller's array; no copy is made.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.MultiChannelExpansionAndCompressionOutputLimitingGainUponTrigger;
        /// <summary>
        /// Parses one record at the start of rawBytes; any exception from FromBytes or the range
        /// checks escapes, so malformed input never yields an instance.
        /// </summary>
        public MmsMultiChannelExpansionAndCompressionOutputLimitingGainUponTriggerModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (
                ushort length
                , bool lastAvailableRecord
                , bool recordToFollow
                , bool interrupted
                , byte requestId
                , bool firstFrameAfterPowerup
                , bool dataVolatile
                , (
                    byte bootCount
                    , uint sequenceNumber
                    , uint timestamp
                    , ushort numberOfValidFrames
                    , IReadOnlyList<byte> frameBytes
                ) rest
            ) = FromBytes(rawBytes, out remainingBytes);
            // With trailing data present, the record length is the distance from rawBytes.Offset
            // to remainingBytes.Offset, which assumes both segments share one array. With no
            // trailing data, the earlier length check forces Count == length + 3, so all of
            // rawBytes belongs to this record.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array,
                rawBytes.Offset,
                remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Length = length;
            LastAvailableRecord = lastAvailableRecord;
            RecordToFollow = recordToFollow;
            Interrupted = interrupted;
            RequestId = requestId;
            FirstFrameAfterPowerup = firstFrameAfterPowerup;
            DataVolatile = dataVolatile;
            BootCount = rest.bootCount;
            SequenceNumber = rest.sequenceNumber;
            Timestamp = rest.timestamp;
            NumberOfValidFrames = rest.numberOfValidFrames;
            FrameBytes = rest.frameBytes;
            // Both values come from 5-bit masks (0xF8 >> 3 and 0x7C >> 2) and so never exceed 31,
            // matching these limits.
            RequestId.ThrowIfOutOfBounds(nameof(RequestId), 0, 31);
            BootCount.ThrowIfOutOfBounds(nameof(BootCount), 0, 31);
            // The bounds equal each type's minimum and maximum, so no decoded value is rejected
            // here.
            SequenceNumber.ThrowIfOutOfBounds(nameof(SequenceNumber), uint.MinValue, uint.MaxValue);
            Timestamp.ThrowIfOutOfBounds(nameof(Timestamp), uint.MinValue, uint.MaxValue);
            NumberOfValidFrames.ThrowIfOutOfBounds(nameof(NumberOfValidFrames), ushort.MinValue, ushort.MaxValue);
        }

        /// <summary>
        /// Number of bytes after the three-byte header: the 12 fixed-field bytes plus the frame
        /// bytes.
        /// </summary>
        public ushort Length { get; }
        public bool LastAvailableRecord { get;}
        public bool RecordToFollow { get;}
        public bool Interrupted { get;}
        public byte RequestId { get;}
        public bool FirstFrameAfterPowerup { get;}
        public bool DataVolatile { get;}
        public byte BootCount { get;}
        public uint SequenceNumber { get;}
        public uint Timestamp { get;}
        public ushort NumberOfValidFrames { get;}
        public IReadOnlyList<byte> FrameBytes { get;}

        /// <summary>
        /// Builds identifier, big-endian length, two flag bytes, sequence number, timestamp, frame
        /// count and frames in that order; length is computed from frameBytes, not supplied by the
        /// caller.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(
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
            IReadOnlyList<byte> frameBytes)
        {
            var bytes = new List<byte>();
            bytes.AddRange(233.ToBigEndianBytes(1));
            // The fixed 12 are two flag bytes, two four-byte integers and the two-byte count; 4
            // frame bytes give a length of 16 and a 19-byte record.
            ushort lengthBytes = (ushort)(12 + frameBytes.Count);
            bytes.AddRange(lengthBytes.ToBigEndianBytes(2));
            byte temp = 0;
            if (lastAvailableRecord)
            {
                temp |= 1;
            }
            if (recordToFollow)
            {
                temp |= 2;
            }
            if (interrupted)
            {
                temp |= 4;
            }
            // Bits 3 to 7 hold requestId, which survives the round trip only for 0 to 31;
            // requestId 2 with interrupted set gives 0x10 | 0x04 = 0x14.
            temp |= (byte)(requestId << 3);
            bytes.Add(temp);
            temp = 0;
            if (firstFrameAfterPowerup)
            {
                temp |= 1;
            }
            if (dataVolatile)
            {
                temp |= 2;
            }
            // bootCount sits in bits 2 to 6 above the two flags; bootCount 7 with dataVolatile set
            // gives 0x1C | 0x02 = 0x1E.
            temp |= (byte)(bootCount << 2);
            bytes.Add(temp);
            bytes.AddRange(sequenceNumber.ToBigEndianBytes(4));
            bytes.AddRange(timestamp.ToBigEndianBytes(4));
            bytes.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
            bytes.AddRange(frameBytes);
            if (bytes.Count < MinimumLength)
            {
                bytes.AddRange(new byte[MinimumLength - bytes.Count]);
            }
            return bytes;
        }

        /// <summary>
        /// Checks the header, then reads each field at a fixed offset from bytes.Offset; frameBytes
        /// is an ArraySegment over the caller's array, not a copy, so changes to that array are
        /// visible through it.
        /// </summary>
        public static ( ushort length
                , bool lastAvailableRecord
                , bool recordToFollow
                , bool interrupted
                , byte requestId
                , bool firstFrameAfterPowerup
                , bool dataVolatile
                , ( byte bootCount
                    , uint sequenceNumber
                    , uint timestamp
                    , ushort numberOfValidFrames
                    , IReadOnlyList<byte> frameBytes) rest )
            FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < MinimumLength)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for {nameof(MmsMultiChannelExpansionAndCompressionOutputLimitingGainUponTriggerModalityV1)}");
            }

            // Reading at bytes.Offset rather than index 0 lets the record sit anywhere inside a
            // larger array.
            if (bytes.Array[bytes.Offset] != 233)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            ushort length = bytes.GetUInt16(1, isBigEndian:true);
            // The length field omits the three header bytes, so length 16 requires at least 19
            // bytes.
            if (bytes.Count < length + 3)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains fewer bytes than the length field indicates for {nameof(MmsMultiChannelExpansionAndCompressionOutputLimitingGainUponTriggerModalityV1)}");
            }
            // Fields past the header fall back to false or 0 when the buffer ends before them; a
            // three-byte buffer whose length is 0 decodes to all defaults.
            var temp = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 1) != 0;
            var lastAvailableRecord = temp;
            temp = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 2) != 0;
            var recordToFollow = temp;
            temp = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 4) != 0;
            var interrupted = temp;
            // 0xF8 isolates bits 3 to 7; byte 0x14 gives 0x10 >> 3 = 2.
            byte tempUByte = bytes.Count < 4 ? (byte)0 : (byte)((byte)(bytes.Array[bytes.Offset + 3] & 0xf8) >> 3);
            var requestId = tempUByte;
            temp = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 1) != 0;
            var firstFrameAfterPowerup = temp;
            temp = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 2) != 0;
            var dataVolatile = temp;
            // 0x7C isolates bits 2 to 6, ignoring bit 7; byte 0x1E gives 0x1C >> 2 = 7.
            tempUByte = bytes.Count < 5 ? (byte)0 : (byte)((byte)(bytes.Array[bytes.Offset + 4] & 0x7c) >> 2);
            var bootCount = tempUByte;
            uint tempUInt = bytes.Count < 9 ? (uint)0 : bytes.GetUInt32(5, isBigEndian:true);
            var sequenceNumber = tempUInt;
            tempUInt = bytes.Count < 13 ? (uint)0 : bytes.GetUInt32(9, isBigEndian:true);
            var timestamp = tempUInt;
            ushort tempUShort = bytes.Count < 15 ? (ushort)0 : bytes.GetUInt16(13, isBigEndian:true);
            var numberOfValidFrames = tempUShort;
            // Frame bytes begin at offset 15 and run for length - 12 bytes; length 12 or below
            // yields the shared empty array.
            IReadOnlyList<byte> tempByteArray = length - 12 <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, length - 12);
            var frameBytes = tempByteArray;
            // Bytes beyond length + 3 are returned for the next record; when the buffer ends
            // exactly at the record the remainder is empty.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return ( length
                , lastAvailableRecord
                , recordToFollow
                , interrupted
                , requestId
                , firstFrameAfterPowerup
                , dataVolatile
                , ( bootCount
                    , sequenceNumber
                    , timestamp
                    , numberOfValidFrames
                    , frameBytes));
        }
        
        public override string ToString()
        {
            return ToString(includeFrames:true);
        }

        /// <summary>
        /// Writes each decoded field and, if includeFrames is true, the frame count and every frame
        /// byte in two-digit hex, followed by the raw record bytes.
        /// </summary>
        public string ToString(bool includeFrames)
        {
            var result = new StringBuilder(nameof(MmsMultiChannelExpansionAndCompressionOutputLimitingGainUponTriggerModalityV1));
            result.Append("(");
            result.Append($"{nameof(Length)}: {Length}");
            result.Append($", {nameof(LastAvailableRecord)}: {LastAvailableRecord}");
            result.Append($", {nameof(RecordToFollow)}: {RecordToFollow}");
            result.Append($", {nameof(Interrupted)}: {Interrupted}");
            result.Append($", {nameof(RequestId)}: {RequestId}");
            result.Append($", {nameof(FirstFrameAfterPowerup)}: {FirstFrameAfterPowerup}");
            result.Append($", {nameof(DataVolatile)}: {DataVolatile}");
            result.Append($", {nameof(BootCount)}: {BootCount}");
            result.Append($", {nameof(SequenceNumber)}: {SequenceNumber}");
            result.Append($", {nameof(Timestamp)}: {Timestamp}");
            result.Append($", {nameof(NumberOfValidFrames)}: {NumberOfValidFrames}");

            if (includeFrames)
            { 
                result.Append($", {nameof(FrameBytes)}: {FrameBytes.Count}");
                for (var i = 0; i < FrameBytes.Count; i++)
                {
                    result.Append(" 0x" + FrameBytes[i].ToString("X2"));
                }
            }
            
            // Appends the raw record's size and hex dump alongside the decoded values for
            // comparison.
            result.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            result.Append(")");
            return result.ToString();
        }

        /// <summary>
        /// Hands back the exact parsed bytes rather than re-encoding, so any bits ToBytes never
        /// sets, such as bit 7 of the second flag byte, are preserved.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }

}
