/*
 * Decodes and encodes one fixed 18-byte frame. Its first byte must be the BeginNvmBlockDiff
 * control value, followed by a 4-byte id, three 3-byte fields, a target-space byte, a flags byte
 * and a 2-byte CRC. The constructor runs FromBytes on the caller's segment, copies the decoded
 * tuple into read-only properties, range-checks them and keeps the segment for GetBytes. ToBytes
 * builds the same layout from separate values without creating an object, and ArrayFromBytes
 * slices a buffer into consecutive 18-byte frames. Equality, hashing and text use the decoded
 * fields, and the As* methods report which frame kind this is.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class AfsReadDfuPackageV1BeginNvmBlockDiffFrame : IAfsReadDfuPackageV1BeginNvmBlockDiffFrame
    {
        /// <summary>
        /// FromBytes runs first, so a wrong control byte throws before any property is set. The
        /// segment is stored as given, not copied, so GetBytes later reflects any change the caller
        /// makes to the underlying array.
        /// </summary>
        public AfsReadDfuPackageV1BeginNvmBlockDiffFrame(ArraySegment<byte> rawBytes)
        {
            var parameters = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            DfuId = parameters.DfuId;
            Length = parameters.Length;
            TargetAddress = parameters.TargetAddress;
            SourceAddress = parameters.SourceAddress;
            TargetSpace = parameters.TargetSpace;
            Flags = parameters.Flags;
            Crc = parameters.Crc;

            // DfuId and Crc are checked against the full range of their types. The other three are
            // capped at 16777215, the largest value three bytes can hold, which matches the 3-byte
            // fields they are read from.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(DfuId, nameof(DfuId), uint.MinValue, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Length, nameof(Length), uint.MinValue, 16777215u);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(TargetAddress, nameof(TargetAddress), uint.MinValue, 16777215u);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SourceAddress, nameof(SourceAddress), uint.MinValue, 16777215u);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Crc, nameof(Crc), ushort.MinValue, ushort.MaxValue);
        }

        /// <summary>
        /// Fixed per class rather than read back from the bytes. At construction FromBytes has
        /// already rejected any other control value, so it matches byte 0 of the stored segment.
        /// </summary>
        public DfuControlParcelsV1 ControlByte { get; } = DfuControlParcelsV1.BeginNvmBlockDiff;

        public uint DfuId { get; }

        public uint Length { get; }

        public uint TargetAddress { get; }

        public uint SourceAddress { get; }

        public DfuNvmBlockTargetIdsV1 TargetSpace { get; }

        public byte Flags { get; }

        public ushort Crc { get; }


        /// <summary>
        /// Writes the control value at byte 0, dfuId at 1-4, length at 5-7, targetAddress at 8-10,
        /// sourceAddress at 11-13, targetSpace at 14, flags at 15 and crc at 16-17, with multi-byte
        /// fields most significant byte first. Unlike the constructor, this method range-checks
        /// nothing.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(      uint dfuId,       uint length,       uint targetAddress,       uint sourceAddress,       DfuNvmBlockTargetIdsV1 targetSpace,       byte flags,       ushort crc)
        {
            var data = new List<byte>();
            
            data.AddRange(((int)DfuControlParcelsV1.BeginNvmBlockDiff).ToBigEndianBytes(1));
            data.AddRange(dfuId.ToBigEndianBytes(4));
            data.AddRange(length.ToBigEndianBytes(3));
            data.AddRange(targetAddress.ToBigEndianBytes(3));
            data.AddRange(sourceAddress.ToBigEndianBytes(3));
            data.AddRange(((int)targetSpace).ToBigEndianBytes(1));
            data.Add(flags);
            data.AddRange(crc.ToBigEndianBytes(2));

            // The writes above already total 18 bytes (1+4+3+3+3+1+1+2), so this padding loop adds
            // nothing for the current layout and only matters if a field gets shorter.
            for (var count = data.Count; count < 18; ++count)
            {
                data.Add(0);
            }
            return data;
        }

        /// <summary>
        /// Expects at least 18 bytes in the segment. Single bytes are read from the backing array
        /// at Offset plus 0, 14 and 15. Wider fields go through the segment's IReadOnlyList view,
        /// which indexes from the segment start, so offsets 1, 5, 8, 11 and 16 line up with the
        /// ToBytes layout.
        /// </summary>
        public static (uint DfuId, uint Length, uint TargetAddress, uint SourceAddress, DfuNvmBlockTargetIdsV1 TargetSpace, byte Flags, ushort Crc) FromBytes(ArraySegment<byte> bytes)
        {
            if (bytes.Array[bytes.Offset] != (int)DfuControlParcelsV1.BeginNvmBlockDiff)
            {
                throw new PiccoloProtocolCommandException($"Unexpected controlByte value", null);
            }

            var dfuId = ((IReadOnlyList<byte>)bytes).GetUInt32(1, true);
            var length = ((IReadOnlyList<byte>)bytes).GetUInt24(5, true);
            var targetAddress = ((IReadOnlyList<byte>)bytes).GetUInt24(8, true);
            var sourceAddress = ((IReadOnlyList<byte>)bytes).GetUInt24(11, true);
            // The enum cast does not check that the byte names a defined member, so an unknown
            // value is kept as a plain number and ToString prints it as such.
            var targetSpace = (DfuNvmBlockTargetIdsV1)bytes.Array[bytes.Offset + 14];
            var flags = (byte)bytes.Array[bytes.Offset + 15];
            var crc = ((IReadOnlyList<byte>)bytes).GetUInt16(16, true);
            
            return (dfuId, length, targetAddress, sourceAddress, targetSpace, flags, crc);
        }

        /// <summary>
        /// The result length is bytes.Count / 18 using integer division. A 40-byte segment gives 2
        /// frames at offsets 0 and 18, and the break drops the last 4 bytes. An empty segment
        /// yields an empty array. Each frame wraps a slice of the same backing array, and a bad
        /// control byte in any slice throws and discards the whole result.
        /// </summary>
        public static IAfsReadDfuPackageV1BeginNvmBlockDiffFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            var resultBuffer = new AfsReadDfuPackageV1BeginNvmBlockDiffFrame[bytes.Count / 18];
            var resultIndex = 0;
            for (var i = 0; i < bytes.Count; i += 18)
            {
                if (bytes.Count - i < 18)
                {
                    break;
                }

                resultBuffer[resultIndex++] = new AfsReadDfuPackageV1BeginNvmBlockDiffFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 18));
            }

            return resultBuffer;
        }

        /// <summary>
        /// Compares decoded field values, not the stored segments, so frames parsed from different
        /// buffers with identical content are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (!(obj is AfsReadDfuPackageV1BeginNvmBlockDiffFrame other))
            {
                return false;
            }

            return Equals(ControlByte, other.ControlByte) && Equals(DfuId, other.DfuId) && Equals(Length, other.Length) && Equals(TargetAddress, other.TargetAddress) && Equals(SourceAddress, other.SourceAddress) && Equals(TargetSpace, other.TargetSpace) && Equals(Flags, other.Flags) && Equals(Crc, other.Crc);
        }

        /// <summary>
        /// Each field hash is multiplied by 397 and XORed in, so the result does not depend on
        /// field order. Equal frames hash alike, but swapping the TargetAddress and SourceAddress
        /// values also produces the same hash.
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
                hashCode ^= SourceAddress.GetHashCode() * 397;
                hashCode ^= TargetSpace.GetHashCode() * 397;
                hashCode ^= Flags.GetHashCode() * 397;
                hashCode ^= Crc.GetHashCode() * 397;
                return hashCode;
            }
        }

        public override string ToString()
        {
            var text = new StringBuilder($"AfsReadDfuPackageV1BeginNvmBlockDiffFrame(");
            text.Append($"ControlByte: {ControlByte}");
            text.Append($", DfuId: {DfuId}");
            text.Append($", Length: {Length}");
            text.Append($", TargetAddress: {TargetAddress}");
            text.Append($", SourceAddress: {SourceAddress}");
            text.Append($", TargetSpace: {TargetSpace}");
            text.Append($", Flags: {Flags}");
            text.Append($", Crc: {Crc}");
            text.Append(")");
            return text.ToString();
        }

        /// <summary>
        /// Returns the original segment passed to the constructor, not a re-encoding built from the
        /// properties.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// The As* family works as a type test. Only this method and AsBeginNvmBlockDiffBaseFrame
        /// return this, and every other conversion returns null, so callers check for null to learn
        /// the frame kind.
        /// </summary>
        public IAfsReadDfuPackageV1BeginNvmBlockDiffFrame AsBeginNvmBlockDiffFrame()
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

        public IAfsReadDfuPackageV1BeginNvmBlockFrame AsBeginNvmBlockFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginNvmBlockCopyFrame AsBeginNvmBlockCopyFrame()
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

        public IAfsReadDfuPackageV1BeginNvmBlockDiffBaseFrame AsBeginNvmBlockDiffBaseFrame()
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

        public IAfsReadDfuPackageV1BeginNvmBlockBaseFrame AsBeginNvmBlockBaseFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginNvmBlockCopyBaseFrame AsBeginNvmBlockCopyBaseFrame()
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
        /// Kept so that GetBytes can hand back the bytes exactly as received. It shares storage
        /// with the caller's array.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
    }
}
