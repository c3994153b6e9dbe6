/*
 * Represents one 18-byte DFU package frame whose control byte is 0x18. The layout is: control byte
 * at 0, DfuId at 1-4, Length at 5-8, four zero bytes at 9-12, FileId at 13-14, FileTypeId at 15
 * and Crc at 16-17. ToBytes writes that layout and FromBytes reads it back; the constructor runs
 * FromBytes and keeps the segment. ArrayFromBytes applies the constructor to consecutive 18-byte
 * slices. The As... methods let a caller holding a frame interface find the concrete kind by
 * testing for null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;
// ReSharper disable RedundantNameQualifier
// ReSharper disable InconsistentNaming
// ReSharper disable UnusedMember.Global

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class AfsReadDfuPackageV1BeginFileFrame : IAfsReadDfuPackageV1BeginFileFrame
    {
        private readonly ArraySegment<Byte> _rawBytes;

        /// <summary>
        /// Fixed rather than read from the bytes; because FromBytes rejects any other control byte,
        /// it always agrees with byte 0.
        /// </summary>
        public DfuControlParcelsV1 ControlByte { get; } = DfuControlParcelsV1.BeginFile;

        public AfsReadDfuPackageV1BeginFileFrame(ArraySegment<Byte> rawBytes)
        {
            var result = FromBytes(rawBytes);
            // The segment is stored as given, not copied, so it shares the caller's array;
            // GetBytes returns it.
            _rawBytes = rawBytes;
            DfuId = result.DfuId;
            Length = result.Length;
            FileId = result.FileId;
            FileTypeId = result.FileTypeId;
            Crc = result.Crc;

            // Number checks
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(DfuId, nameof(DfuId), 0U, 0xFFFFFFFFU);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Length, nameof(Length), 0U, 0xFFFFFFFFU);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(FileId, nameof(FileId), (UInt16)0, (UInt16)0xFFFFU);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Crc, nameof(Crc), (UInt16)0, (UInt16)0xFFFFU);
        }

        public UInt32 DfuId { get; }

        public UInt32 Length { get; }

        public UInt16 FileId { get; }

        public FileTypeIds FileTypeId { get; }

        public UInt16 Crc { get; }

        /// <summary>
        /// Writes 1 + 4 + 4 + 4 + 2 + 1 + 2 = 18 bytes, with multi-byte fields big-endian, at the
        /// offsets FromBytes reads.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(UInt32 dfuId, UInt32 length, UInt16 fileId, FileTypeIds fileTypeId, UInt16 crc)
        {
            var values = new List<byte>();
            values.AddRange((IEnumerable<byte>)(IReadOnlyList<byte>)0x18.ToBigEndianBytes(1));
            values.AddRange((IEnumerable<byte>)(IReadOnlyList<byte>)dfuId.ToBigEndianBytes(4));
            values.AddRange((IEnumerable<byte>)(IReadOnlyList<byte>)length.ToBigEndianBytes(4));
            // Bytes 9-12 are written as zeros; FromBytes skips them and Equals ignores them.
            values.AddRange((IEnumerable<byte>)(IReadOnlyList<byte>)new byte[4]);
            values.AddRange((IEnumerable<byte>)(IReadOnlyList<byte>)fileId.ToBigEndianBytes(2));
            values.AddRange((IEnumerable<byte>)(IReadOnlyList<byte>)((Int32)fileTypeId).ToBigEndianBytes(1));
            values.AddRange((IEnumerable<byte>)(IReadOnlyList<byte>)crc.ToBigEndianBytes(2));
            if (values.Count < 18)
            {
                values.AddRange((IEnumerable<byte>)(IReadOnlyList<byte>)new byte[18 - values.Count]);
            }
            return values;
        }

        public static (UInt32 DfuId, UInt32 Length, UInt16 FileId, FileTypeIds FileTypeId, UInt16 Crc) FromBytes(ArraySegment<byte> bytes)
        {
            // Byte 0 is read through the underlying array at the segment's offset, so the segment
            // must not be empty. Its length is not checked here; callers pass 18-byte slices.
            var controlByte = bytes.Array[bytes.Offset];
            if (controlByte != 0x18)
            {
                throw new PiccoloProtocolCommandException("Unexpected controlByte value");
            }

            var dfuId = ((IReadOnlyList<byte>)bytes).GetUInt32(1, true);
            var length = ((IReadOnlyList<byte>)bytes).GetUInt32(5, true);
            var fileId = ((IReadOnlyList<byte>)bytes).GetUInt16(13, true);
            // Casting a byte to the enum accepts any value, so FileTypeId may hold a number with
            // no named member.
            var fileTypeId = (FileTypeIds)bytes.Array[bytes.Offset + 15];
            var crc = ((IReadOnlyList<byte>)bytes).GetUInt16(16, true);
            return (dfuId, length, fileId, fileTypeId, crc);
        }

        public static IAfsReadDfuPackageV1BeginFileFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // The array holds whole frames only: 40 bytes give 2 frames at offsets 0 and 18, and
            // the last 4 bytes are ignored.
            var parsedValues = new AfsReadDfuPackageV1BeginFileFrame[(Int32)(bytes.Count / 18)];
            var arrayIndex = 0;
            for (var i = 0; i < bytes.Count; i += 18)
            {
                // Stops before a trailing partial frame, so each slice handed to the constructor
                // is a full 18 bytes.
                if ((bytes.Count - i) < 18)
                {
                    break;
                }
                // Each slice shares the input array. A slice whose first byte is not 0x18 makes
                // the constructor throw, which ends the whole call.
                parsedValues[arrayIndex++] = new AfsReadDfuPackageV1BeginFileFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 18));
            }
            return parsedValues;
        }

        public override Boolean Equals(Object obj)
        {
            if (ReferenceEquals(this, obj)) { return true; }

            if (!(obj is AfsReadDfuPackageV1BeginFileFrame other))
            {
                return false;
            }

            // Equality uses the decoded fields only, so two frames that differ just in the
            // reserved bytes 9-12 compare equal.
            return Object.Equals(this.ControlByte, other.ControlByte)
                   && Object.Equals(this.DfuId, other.DfuId)
                   && Object.Equals(this.Length, other.Length)
                   && Object.Equals(this.FileId, other.FileId)
                   && Object.Equals(this.FileTypeId, other.FileTypeId)
                   && Object.Equals(this.Crc, other.Crc);
        }

        public override Int32 GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                // Built from the same fields as Equals, so equal frames get equal hashes.
                hashCode = hashCode ^ (this.ControlByte.GetHashCode() * 397);

                hashCode = hashCode ^ (this.DfuId.GetHashCode() * 397);
                hashCode = hashCode ^ (this.Length.GetHashCode() * 397);
                hashCode = hashCode ^ (this.FileId.GetHashCode() * 397);
                hashCode = hashCode ^ (this.FileTypeId.GetHashCode() * 397);
                hashCode = hashCode ^ (this.Crc.GetHashCode() * 397);

                return hashCode;
            }
        }

        public override String ToString()
        {
            var stringBuilder = new StringBuilder("AfsReadDfuPackageV1BeginFileFrame(");
            stringBuilder.Append($"ControlByte: {this.ControlByte}");
            stringBuilder.Append($", DfuId: {this.DfuId}");
            stringBuilder.Append($", Length: {this.Length}");
            stringBuilder.Append($", FileId: {this.FileId}");
            stringBuilder.Append($", FileTypeId: {this.FileTypeId}");
            stringBuilder.Append($", Crc: {this.Crc}");
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        public IReadOnlyList<byte> GetBytes() => this._rawBytes;

        /// <summary>
        /// This kind answers only its own two casts, to the frame and base-frame interfaces; every
        /// other As... method returns null.
        /// </summary>
        public IAfsReadDfuPackageV1BeginFileFrame AsBeginFileFrame() => this;

        public IAfsReadDfuPackageV1BeginImagePackageFrame AsBeginImagePackageFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockFrame AsBeginNvmBlockFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockCopyFrame AsBeginNvmBlockCopyFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockDiffFrame AsBeginNvmBlockDiffFrame() => null;

        public IAfsReadDfuPackageV1BeginScriptFrame AsBeginScriptFrame() => null;

        public IAfsReadDfuPackageV1BeginScriptPackageFrame AsBeginScriptPackageFrame() => null;

        public IAfsReadDfuPackageV1BookmarkFrame AsBookmarkFrame() => null;

        public IAfsReadDfuPackageV1DfuPackageFrame AsDfuPackageFrame() => null;

        public IAfsReadDfuPackageV1EmptyFrame AsEmptyFrame() => null;

        public IAfsReadDfuPackageV1EndFileFrame AsEndFileFrame() => null;

        public IAfsReadDfuPackageV1EndImagePackageFrame AsEndImagePackageFrame() => null;

        public IAfsReadDfuPackageV1EndNvmBlockFrame AsEndNvmBlockFrame() => null;

        public IAfsReadDfuPackageV1EndNvmBlockCopyFrame AsEndNvmBlockCopyFrame() => null;

        public IAfsReadDfuPackageV1EndNvmBlockDiffFrame AsEndNvmBlockDiffFrame() => null;

        public IAfsReadDfuPackageV1EndScriptFrame AsEndScriptFrame() => null;

        public IAfsReadDfuPackageV1EndScriptPackageFrame AsEndScriptPackageFrame() => null;

        public IAfsReadDfuPackageV1BeginFileBaseFrame AsBeginFileBaseFrame() => this;

        public IAfsReadDfuPackageV1BeginImagePackageBaseFrame AsBeginImagePackageBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockBaseFrame AsBeginNvmBlockBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockCopyBaseFrame AsBeginNvmBlockCopyBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockDiffBaseFrame AsBeginNvmBlockDiffBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginScriptBaseFrame AsBeginScriptBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginScriptPackageBaseFrame AsBeginScriptPackageBaseFrame() => null;

        public IAfsReadDfuPackageV1BookmarkBaseFrame AsBookmarkBaseFrame() => null;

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
