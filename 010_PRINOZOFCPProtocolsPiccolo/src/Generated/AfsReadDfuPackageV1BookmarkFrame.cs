/*
 * Decodes and encodes the 18-byte bookmark frame of a DFU package read: a control byte that must
 * equal 15, a 4-byte DfuId, a 4-byte SequenceNumber, 7 data bytes and a 2-byte Crc. The
 * constructor runs FromBytes on a raw segment, checks the decoded fields and keeps the segment, so
 * GetBytes hands back the bytes as received. The static ToBytes builds the same layout from field
 * values, and ArrayFromBytes cuts a longer buffer into consecutive 18-byte frames. The As methods
 * let callers that hold the shared frame interface pick out this kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class AfsReadDfuPackageV1BookmarkFrame : IAfsReadDfuPackageV1BookmarkFrame
    {
        /// <summary>
        /// An ArraySegment is a view over the caller's array, not a copy, so later writes to that
        /// array change what GetBytes returns. The decoded properties keep the values read at
        /// construction.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Decoding runs first, so a wrong control byte or a too-short data range throws from
        /// FromBytes before any property is set. The Data check below then rejects any count other
        /// than exactly 7.
        /// </summary>
        public AfsReadDfuPackageV1BookmarkFrame(ArraySegment<byte> rawBytes)
        {
            var (dfuId, sequenceNumber, data, crc) = FromBytes(rawBytes);
            _rawBytes = rawBytes;

            DfuId = dfuId;
            SequenceNumber = sequenceNumber;
            Data = data;
            Crc = crc;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(DfuId, nameof(DfuId), uint.MinValue, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, nameof(SequenceNumber), uint.MinValue, uint.MaxValue);
            if (Data.Count != 7)
            {
                throw new ArgumentOutOfRangeException(nameof(Data), System.FormattableString.Invariant($"Invalid data length of '{Data.Count}'. The buffer should have at least 7 byte(s) and at most 7 byte(s)."));
            }

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Crc, nameof(Crc), ushort.MinValue, ushort.MaxValue);
        }

        public uint DfuId { get; }

        public uint SequenceNumber { get; }

        public IReadOnlyList<byte> Data { get; }

        public ushort Crc { get; }

        /// <summary>
        /// Writes the fields in wire order: control byte 15, dfuId and sequenceNumber as 4
        /// big-endian bytes each, the 7 data bytes, then crc as 2 big-endian bytes. That gives 1 +
        /// 4 + 4 + 7 + 2 = 18 bytes, the size ArrayFromBytes steps by. Data of any other length
        /// throws, and the result is a new list rather than a received segment.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(uint dfuId, uint sequenceNumber, IReadOnlyList<byte> data, ushort crc)
        {
            var bytes = new List<byte>();

            // Control flags for bookmark
            bytes.AddRange((15).ToBigEndianBytes(1));

            bytes.AddRange(dfuId.ToBigEndianBytes(4));
            bytes.AddRange(sequenceNumber.ToBigEndianBytes(4));

            if (data.Count != 7)
            {
                throw new ArgumentOutOfRangeException(nameof(data), System.FormattableString.Invariant($"Invalid data length of '{data.Count}'. The buffer should have at least 7 byte(s) and at most 7 byte(s)."));
            }
            bytes.AddRange(data);

            if (data.Count < 1)
            {
                // Add bytes to meet the required amount of bytes
                var valuesToAdd = Enumerable.Repeat((byte)0x00, 1 - data.Count * 7).ToArray();
                bytes.AddRange(valuesToAdd);
            }

            bytes.AddRange(crc.ToBigEndianBytes(2));
            if (bytes.Count < 18)
            {
                // Add bytes to meet the required amount of bytes
                var valuesToAdd = Enumerable.Repeat((byte)0x00, 18 - bytes.Count).ToArray();
                bytes.AddRange(valuesToAdd);
            }

            return bytes;
        }

        /// <summary>
        /// Reads at fixed offsets from the segment's Offset: control byte at 0, DfuId at 1,
        /// SequenceNumber at 5, data from 9 up to 16 and Crc at 16. Only the control byte is
        /// compared with a fixed value; Crc is returned as read and nothing here checks it against
        /// the other bytes.
        /// </summary>
        public static (uint dfuId, uint sequenceNumber, IReadOnlyList<byte> data, ushort crc) FromBytes(ArraySegment<byte> bytes)
        {
            // Indexes the backing array at bytes.Offset, so this is the first byte of the segment,
            // not of the whole array.
            var controlByte = bytes.Array[bytes.Offset];
            if (controlByte != 15)
            {
                throw new PiccoloProtocolCommandException("Unexpected controlByte value");
            }

            var dfuId = bytes.GetUInt32(1);
            var sequenceNumber = bytes.GetUInt32(5);
            var data = bytes.TakeRange(9, 16).ToArray();
            // Only a short range is rejected here; the constructor separately requires exactly 7
            // bytes.
            if (data.Length < 7)
            {
                throw new ArgumentOutOfRangeException(nameof(data), System.FormattableString.Invariant($"Bytes count is less than expected array length 7."));
            }

            var crc = bytes.GetUInt16(16);

            return (dfuId, sequenceNumber, data, crc);
        }

        /// <summary>
        /// Allocates bytes.Count / 18 slots and ignores trailing bytes that do not fill a whole
        /// frame, so 40 bytes give 2 frames and the last 4 bytes are dropped. Each frame is a new
        /// segment over the same backing array. Any frame whose first byte is not 15 throws, which
        /// ends the whole call.
        /// </summary>
        public static IAfsReadDfuPackageV1BookmarkFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            var frameSize = 18;
            var listToReturn = new AfsReadDfuPackageV1BookmarkFrame[bytes.Count / frameSize];
            var index = 0;
            for (var offset = 0; offset < bytes.Count; offset += frameSize)
            {
                if (bytes.Count - offset < frameSize)
                {
                    break;
                }

                listToReturn[index++] = new AfsReadDfuPackageV1BookmarkFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + offset, frameSize));
            }

            return listToReturn;
        }

        /// <summary>
        /// Starts with a reference check, then requires the same concrete class. ControlByte is the
        /// same fixed value on every instance, so in practice the decoded fields decide the result.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }

            if (!(obj is AfsReadDfuPackageV1BookmarkFrame other))
            {
                return false;
            }

            // Data is compared byte by byte, so two frames match on Data when both lists hold the
            // same bytes in the same order.
            return (object.Equals(ControlByte, other.ControlByte)) && 
                   (object.Equals(DfuId, other.DfuId)) && 
                   (object.Equals(SequenceNumber, other.SequenceNumber)) && 
                   (Data.SequenceEqual(other.Data)) && 
                   (object.Equals(Crc, other.Crc));
        }

        /// <summary>
        /// Multiplication binds tighter than ^, so each field's hash is multiplied by 397 and then
        /// XORed. Keep the fields here in step with those compared in Equals so that equal frames
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ 
                   ControlByte.GetHashCode() * 397 ^ 
                   DfuId.GetHashCode() * 397 ^ 
                   SequenceNumber.GetHashCode() * 397 ^ 
                   EnumerableExtensions.GetHashCode<byte>(Data) * 397 ^ 
                   Crc.GetHashCode() * 397;
        }

        /// <summary>
        /// Data is shown as its length in brackets, followed by its bytes as space-separated hex.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder("AfsReadDfuPackageV1BookmarkFrame(");
            builder.Append(string.Format("ControlByte: {0}", ControlByte));
            builder.Append(string.Format(", DfuId: {0}", DfuId));
            builder.Append(string.Format(", SequenceNumber: {0}", SequenceNumber));
            builder.Append(string.Format(", Data: [{0}] {1}", Data.Count, Data.ToHexString(" ")));
            builder.Append(string.Format(", Crc: {0}", Crc));
            builder.Append(")");

            return builder.ToString();
        }

        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        /// <summary>
        /// Fixed to Bookmark for this class. ToBytes and FromBytes use the literal 15 for the
        /// control byte rather than reading this property.
        /// </summary>
        public DfuControlParcelsV1 ControlByte { get; } = DfuControlParcelsV1.Bookmark;

        /// <summary>
        /// The As methods act as typed casts over the shared frame interface. Only AsBookmarkFrame
        /// and AsBookmarkBaseFrame return this instance and every other one returns null, so a
        /// caller can tell a frame's kind by which call gives a non-null result.
        /// </summary>
        public IAfsReadDfuPackageV1BookmarkFrame AsBookmarkFrame() => this;

        public IAfsReadDfuPackageV1BeginFileFrame AsBeginFileFrame() => null;

        public IAfsReadDfuPackageV1BeginImagePackageFrame AsBeginImagePackageFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockFrame AsBeginNvmBlockFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockCopyFrame AsBeginNvmBlockCopyFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockDiffFrame AsBeginNvmBlockDiffFrame() => null;

        public IAfsReadDfuPackageV1BeginScriptFrame AsBeginScriptFrame() => null;

        public IAfsReadDfuPackageV1BeginScriptPackageFrame AsBeginScriptPackageFrame() => null;

        public IAfsReadDfuPackageV1DfuPackageFrame AsDfuPackageFrame() => null;
        public IAfsReadDfuPackageV1EmptyFrame AsEmptyFrame() => null;
        public IAfsReadDfuPackageV1EndFileFrame AsEndFileFrame() => null;

        public IAfsReadDfuPackageV1EndImagePackageFrame AsEndImagePackageFrame() => null;

        public IAfsReadDfuPackageV1EndNvmBlockFrame AsEndNvmBlockFrame() => null;

        public IAfsReadDfuPackageV1EndNvmBlockCopyFrame AsEndNvmBlockCopyFrame() => null;

        public IAfsReadDfuPackageV1EndNvmBlockDiffFrame AsEndNvmBlockDiffFrame() => null;

        public IAfsReadDfuPackageV1EndScriptFrame AsEndScriptFrame() => null;

        public IAfsReadDfuPackageV1EndScriptPackageFrame AsEndScriptPackageFrame() => null;

        public IAfsReadDfuPackageV1BookmarkBaseFrame AsBookmarkBaseFrame() => this;

        public IAfsReadDfuPackageV1BeginFileBaseFrame AsBeginFileBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginImagePackageBaseFrame AsBeginImagePackageBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockBaseFrame AsBeginNvmBlockBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockCopyBaseFrame AsBeginNvmBlockCopyBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockDiffBaseFrame AsBeginNvmBlockDiffBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginScriptBaseFrame AsBeginScriptBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginScriptPackageBaseFrame AsBeginScriptPackageBaseFrame() => null;

        public IAfsReadDfuPackageV1DfuPackageBaseFrame AsDfuPackageBaseFrame() => null;
        public IAfsReadDfuPackageV1EmptyBaseFrame AsEmptyBaseFrame() => null;
        public IAfsReadDfuPackageV1EndFileBaseFrame AsEndFileBaseFrame() => null;

        public IAfsReadDfuPackageV1EndImagePackageBaseFrame AsEndImagePackageBaseFrame() => null;

        public IAfsReadDfuPackageV1EndNvmBlockBaseFrame AsEndNvmBlockBaseFrame() => null;

        public IAfsReadDfuPackageV1EndNvmBlockCopyBaseFrame AsEndNvmBlockCopyBaseFrame() => null;

        public IAfsReadDfuPackageV1EndNvmBlockDiffBaseFrame AsEndNvmBlockDiffBaseFrame() => null;

        public IAfsReadDfuPackageV1EndScriptBaseFrame AsEndScriptBaseFrame() => null;

        public IAfsReadDfuPackageV1EndScriptPackageBaseFrame AsEndScriptPackageBaseFrame() => null;
    }
}
