/*
 * Decodes and encodes one fixed 18-byte frame. Its first byte must be the BeginNvmBlock control
 * value, followed by a 4-byte id, a 4-byte length, a 4-byte target address, a byte written as zero
 * and never read, a target-space byte, a compressed byte and a 2-byte CRC. The constructor passes
 * the segment to FromBytes, copies the tuple into read-only properties, range-checks them and
 * keeps the segment for GetBytes. ToBytes produces the same layout from loose values,
 * ArrayFromBytes splits a buffer into consecutive frames, and the As* methods report the frame
 * kind by returning this or null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class AfsReadDfuPackageV1BeginNvmBlockFrame : IAfsReadDfuPackageV1BeginNvmBlockFrame
    {
        /// <summary>
        /// FromBytes validates the control byte before anything is stored. The segment is kept as a
        /// view on the caller's array, not as a copy.
        /// </summary>
        public AfsReadDfuPackageV1BeginNvmBlockFrame(ArraySegment<byte> rawBytes)
        {
            var parameters = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            DfuId = parameters.DfuId;
            Length = parameters.Length;
            TargetAddress = parameters.TargetAddress;
            TargetSpace = parameters.TargetSpace;
            Compressed = parameters.Compressed;
            Crc = parameters.Crc;

            // Every bound here spans the whole range of the property's type, which matches these
            // fields being read as full 4-byte and 2-byte values.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(DfuId, nameof(DfuId), uint.MinValue, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Length, nameof(Length), uint.MinValue, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(TargetAddress, nameof(TargetAddress), uint.MinValue, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Crc, nameof(Crc), ushort.MinValue, ushort.MaxValue);
        }

        /// <summary>
        /// Set per class, not read from the bytes. FromBytes has already rejected any other value
        /// at byte 0, so the two agree when the frame is built.
        /// </summary>
        public DfuControlParcelsV1 ControlByte { get; } = DfuControlParcelsV1.BeginNvmBlock;

        public uint DfuId { get; }

        public uint Length { get; }

        public uint TargetAddress { get; }

        public DfuNvmBlockTargetIdsV1 TargetSpace { get; }

        /// <summary>
        /// Holds all of byte 15. ToBytes ORs it into a zero flags byte, so the value round-trips
        /// unchanged, including any bits other than the lowest.
        /// </summary>
        public byte Compressed { get; }

        public ushort Crc { get; }


        /// <summary>
        /// Writes the control value at byte 0, dfuId at 1-4, length at 5-8, targetAddress at 9-12,
        /// a zero at 13, targetSpace at 14, the flags byte at 15 and crc at 16-17, with multi-byte
        /// fields most significant byte first. Nothing is range-checked here.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(      uint dfuId,       uint length,       uint targetAddress,       DfuNvmBlockTargetIdsV1 targetSpace,       byte compressed,       ushort crc)
        {
            var data = new List<byte>();
            
            data.AddRange(((int)DfuControlParcelsV1.BeginNvmBlock).ToBigEndianBytes(1));
            data.AddRange(dfuId.ToBigEndianBytes(4));
            data.AddRange(length.ToBigEndianBytes(4));
            data.AddRange(targetAddress.ToBigEndianBytes(4));
            // Byte 13 is filler. FromBytes skips it, so whatever it holds never reaches a
            // property.
            data.Add(0);
            data.AddRange(((int)targetSpace).ToBigEndianBytes(1));
            var flags = (byte)0;
            flags |= compressed;
            data.Add(flags);
            data.AddRange(crc.ToBigEndianBytes(2));

            // The writes already sum to 18 bytes (1+4+4+4+1+1+1+2), so for the current layout this
            // loop appends nothing.
            for (var count = data.Count; count < 18; ++count)
            {
                data.Add(0);
            }
            return data;
        }

        /// <summary>
        /// Needs at least 18 bytes. Offsets 1, 5, 9 and 16 go through the segment's IReadOnlyList
        /// view, which indexes from the segment start. The control, target-space and compressed
        /// bytes come from the backing array at Offset plus 0, 14 and 15, so both kinds of read
        /// reach the same positions.
        /// </summary>
        public static (uint DfuId, uint Length, uint TargetAddress, DfuNvmBlockTargetIdsV1 TargetSpace, byte Compressed, ushort Crc) FromBytes(ArraySegment<byte> bytes)
        {
            if (bytes.Array[bytes.Offset] != (int)DfuControlParcelsV1.BeginNvmBlock)
            {
                throw new PiccoloProtocolCommandException($"Unexpected controlByte value", null);
            }

            var dfuId = ((IReadOnlyList<byte>)bytes).GetUInt32(1, true);
            var length = ((IReadOnlyList<byte>)bytes).GetUInt32(5, true);
            var targetAddress = ((IReadOnlyList<byte>)bytes).GetUInt32(9, true);
            var targetSpace = (DfuNvmBlockTargetIdsV1)bytes.Array[bytes.Offset + 14];
            var compressed = (byte)bytes.Array[bytes.Offset + 15];
            var crc = ((IReadOnlyList<byte>)bytes).GetUInt16(16, true);
            
            return (dfuId, length, targetAddress, targetSpace, compressed, crc);
        }

        /// <summary>
        /// Allocates bytes.Count / 18 slots. A 37-byte buffer gives 2 frames at offsets 0 and 18,
        /// and the final byte is ignored. The frames share the input's backing array, and one slice
        /// with the wrong control byte makes the whole call throw.
        /// </summary>
        public static IAfsReadDfuPackageV1BeginNvmBlockFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            var resultBuffer = new AfsReadDfuPackageV1BeginNvmBlockFrame[bytes.Count / 18];
            var resultIndex = 0;
            for (var i = 0; i < bytes.Count; i += 18)
            {
                if (bytes.Count - i < 18)
                {
                    break;
                }

                resultBuffer[resultIndex++] = new AfsReadDfuPackageV1BeginNvmBlockFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 18));
            }

            return resultBuffer;
        }

        /// <summary>
        /// Equality uses decoded fields only, so two segments that differ only in byte 13 compare
        /// equal, even though GetBytes would return different content.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (!(obj is AfsReadDfuPackageV1BeginNvmBlockFrame other))
            {
                return false;
            }

            return Equals(ControlByte, other.ControlByte) && Equals(DfuId, other.DfuId) && Equals(Length, other.Length) && Equals(TargetAddress, other.TargetAddress) && Equals(TargetSpace, other.TargetSpace) && Equals(Compressed, other.Compressed) && Equals(Crc, other.Crc);
        }

        /// <summary>
        /// XOR of the field hashes, each scaled by 397. It stays consistent with Equals because it
        /// uses the same fields, and both leave byte 13 out.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = 0;
                hashCode ^= ControlByte.GetHashCode() * 397;
                hashCode ^= DfuId.GetHashCode() * 397;
                hashCode ^= Length.GetHashCode() * 397;
                hashCode ^= TargetAddress.GetHashCode() * 397;
                hashCode ^= TargetSpace.GetHashCode() * 397;
                hashCode ^= Compressed.GetHashCode() * 397;
                hashCode ^= Crc.GetHashCode() * 397;
                return hashCode;
            }
        }

        public override string ToString()
        {
            var text = new StringBuilder($"AfsReadDfuPackageV1BeginNvmBlockFrame(");
            text.Append($"ControlByte: {ControlByte}");
            text.Append($", DfuId: {DfuId}");
            text.Append($", Length: {Length}");
            text.Append($", TargetAddress: {TargetAddress}");
            text.Append($", TargetSpace: {TargetSpace}");
            text.Append($", Compressed: {Compressed}");
            text.Append($", Crc: {Crc}");
            text.Append(")");
            return text.ToString();
        }

        /// <summary>
        /// Returns the stored segment as received, byte 13 included, rather than rebuilding it with
        /// ToBytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// Only this method and AsBeginNvmBlockBaseFrame return this. Every other As* method
        /// returns null, so a non-null result identifies the frame as BeginNvmBlock.
        /// </summary>
        public IAfsReadDfuPackageV1BeginNvmBlockFrame AsBeginNvmBlockFrame()
        {
            return this;
        }

        public IAfsReadDfuPackageV1BeginFileFrame AsBeginFileFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginImagePackageFrame AsBeginImagePackageFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginNvmBlockCopyFrame AsBeginNvmBlockCopyFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginNvmBlockDiffFrame AsBeginNvmBlockDiffFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginScriptFrame AsBeginScriptFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginScriptPackageFrame AsBeginScriptPackageFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BookmarkFrame AsBookmarkFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1DfuPackageFrame AsDfuPackageFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EmptyFrame AsEmptyFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndFileFrame AsEndFileFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndImagePackageFrame AsEndImagePackageFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndNvmBlockFrame AsEndNvmBlockFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndNvmBlockCopyFrame AsEndNvmBlockCopyFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndNvmBlockDiffFrame AsEndNvmBlockDiffFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndScriptFrame AsEndScriptFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndScriptPackageFrame AsEndScriptPackageFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginNvmBlockBaseFrame AsBeginNvmBlockBaseFrame()
        {
            return this;
        }

        public IAfsReadDfuPackageV1BeginFileBaseFrame AsBeginFileBaseFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginImagePackageBaseFrame AsBeginImagePackageBaseFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginNvmBlockCopyBaseFrame AsBeginNvmBlockCopyBaseFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginNvmBlockDiffBaseFrame AsBeginNvmBlockDiffBaseFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginScriptBaseFrame AsBeginScriptBaseFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginScriptPackageBaseFrame AsBeginScriptPackageBaseFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BookmarkBaseFrame AsBookmarkBaseFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1DfuPackageBaseFrame AsDfuPackageBaseFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EmptyBaseFrame AsEmptyBaseFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndFileBaseFrame AsEndFileBaseFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndImagePackageBaseFrame AsEndImagePackageBaseFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndNvmBlockBaseFrame AsEndNvmBlockBaseFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndNvmBlockCopyBaseFrame AsEndNvmBlockCopyBaseFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndNvmBlockDiffBaseFrame AsEndNvmBlockDiffBaseFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndScriptBaseFrame AsEndScriptBaseFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndScriptPackageBaseFrame AsEndScriptPackageBaseFrame()
        {
            return null;
        }

        /// <summary>
        /// Backs GetBytes and shares storage with the caller's array, so later writes to that array
        /// show through.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
    }
}
