/*
 * Encodes and decodes the 18-byte end-image-package frame, which is tagged by control byte 2 and
 * carries DfuId, PackageDataCrc and Crc. ToBytes writes the control byte, two 4-byte values, seven
 * zero bytes and a 2-byte Crc. FromBytes verifies the tag and reads the values back from the same
 * positions. The constructor and ArrayFromBytes build instances only through FromBytes, keeping
 * the caller's segment for GetBytes. The As… methods hand back this for the end-image-package and
 * end-image-package base views and null for every other frame kind.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class AfsReadDfuPackageV1EndImagePackageFrame : IAfsReadDfuPackageV1EndImagePackageFrame
    {
        /// <summary>
        /// Every frame of this kind is exactly this long: 1 + 4 + 4 + 7 + 2 bytes.
        /// </summary>
        private const int PacketSize = 18;
        /// <summary>
        /// Holds the caller's segment as given, with no copy. It is set only once decoding has
        /// succeeded.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
        /// <summary>
        /// Fixed by an initializer rather than read from the bytes. FromBytes separately requires
        /// the raw tag to be 2.
        /// </summary>
        public DfuControlParcelsV1 ControlByte { get; } = DfuControlParcelsV1.EndImagePackage;
        public AfsReadDfuPackageV1EndImagePackageFrame(ArraySegment<byte> rawBytes)
        {
            // FromBytes runs first, so a segment with the wrong tag throws
            // PiccoloProtocolCommandException before any field is set.
            var (dfuId, packageDataCrc, crc) = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            DfuId = dfuId;
            PackageDataCrc = packageDataCrc;
            Crc = crc;
            // These bounds cover the whole range of each property's type.
            DfuId.ThrowIfOutOfBounds(@"DfuId", uint.MinValue, uint.MaxValue);
            PackageDataCrc.ThrowIfOutOfBounds(@"PackageDataCrc", uint.MinValue, uint.MaxValue);
            Crc.ThrowIfOutOfBounds(@"Crc", ushort.MinValue, ushort.MaxValue);
        }
        public uint DfuId { get; }

        public uint PackageDataCrc { get; }

        public ushort Crc { get; }

        /// <summary>
        /// Offsets: 0 is the tag, 1–4 dfuId, 5–8 packageDataCrc, 9–15 zeros and 16–17 crc. The
        /// widths come from the length arguments, which together total 18.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(uint dfuId, uint packageDataCrc, ushort crc)
        {
            var bytes = new List<byte>();
            bytes.AddRange(IntExtensions.ToBigEndianBytes(2, 1));
            bytes.AddRange(UIntExtensions.ToBigEndianBytes(dfuId, 4));
            bytes.AddRange(UIntExtensions.ToBigEndianBytes(packageDataCrc, 4));
            // The seven zero bytes keep crc at offset 16, matching the read in FromBytes.
            bytes.AddRange(new byte[7]);
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes((ushort) crc, 2));
            // The fields already fill 18 bytes, so no padding is added with the current layout.
            if (bytes.Count < PacketSize) bytes.AddRange(new byte[PacketSize - bytes.Count]);
            return bytes;
        }
        /// <summary>
        /// Only the tag and the three value offsets are read. Reserved bytes 9 to 15 can hold
        /// anything and still decode.
        /// </summary>
        public static (uint dfuId, uint packageDataCrc, ushort crc) FromBytes(ArraySegment<byte> bytes)
        {
            if (bytes.Array[bytes.Offset] != 2)
                throw new PiccoloProtocolCommandException("Unexpected controlByte value", null);
            var dfuId = bytes.GetUInt32(1, true);
            var packageDataCrc = bytes.GetUInt32(5, true);
            var crc = bytes.GetUInt16(16, true);
            return (dfuId, packageDataCrc, crc);
        }
        public static IAfsReadDfuPackageV1EndImagePackageFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // Sized as Count / 18. For example, 54 bytes give 3 frames, and 60 bytes also give 3
            // frames with 6 bytes ignored.
            var results = new AfsReadDfuPackageV1EndImagePackageFrame[bytes.Count / PacketSize];
            var resultsIndex = 0;
            for (var i = 0; i < bytes.Count; i += PacketSize)
            {
                // Prevents slicing past the end when the input isn't a multiple of 18.
                if (bytes.Count - i < PacketSize) break;
                // Slices share the input array. A wrong tag in any slice throws and no partial
                // array is returned.
                results[resultsIndex++] = new AfsReadDfuPackageV1EndImagePackageFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + i, PacketSize));
            }
            return results;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is AfsReadDfuPackageV1EndImagePackageFrame o)) return false;
            // Because ControlByte is the same on every instance, two frames are equal exactly when
            // DfuId, PackageDataCrc and Crc match. The reserved bytes play no part.
            return Equals(ControlByte, o.ControlByte)
                && Equals(DfuId, o.DfuId)
                && Equals(PackageDataCrc, o.PackageDataCrc)
                && Equals(Crc, o.Crc)
                ;
        }

        public override int GetHashCode()
        {
            // XORs each field's hash, multiplied by 397, into a result that starts at 0. The
            // unchecked block allows the products to wrap.
            unchecked
            {
                var result = 0;
                result = result ^ (ControlByte.GetHashCode() * 397);
                result = result ^ (DfuId.GetHashCode() * 397);
                result = result ^ (PackageDataCrc.GetHashCode() * 397);
                result = result ^ (Crc.GetHashCode() * 397);
                return result;
            }
        }

        public override string ToString()
        {
            // Shows the control byte and the three decoded values, but not the raw or reserved
            // bytes.
            var result = new StringBuilder("AfsReadDfuPackageV1EndImagePackageFrame(");
            result.Append($"ControlByte: {ControlByte}");
            result.Append($", DfuId: {DfuId}");
            result.Append($", PackageDataCrc: {PackageDataCrc}");
            result.Append($", Crc: {Crc}");
            result.Append(")");
            return result.ToString();
        }

        /// <summary>
        /// Gives back the stored segment, so it reflects the caller's array rather than a snapshot.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        /// <summary>
        /// Together with AsEndImagePackageBaseFrame, this is a view that returns this. Each other
        /// As method returns null, letting callers pick the frame kind by null checks.
        /// </summary>
        public IAfsReadDfuPackageV1EndImagePackageFrame AsEndImagePackageFrame()
        {
            return this;
        }
        /// <summary>
        /// Returns null because this frame is not a begin-file frame. Every later non-matching view
        /// does the same.
        /// </summary>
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
        /// <summary>
        /// Base-frame counterpart of AsEndImagePackageFrame; it also returns this.
        /// </summary>
        public IAfsReadDfuPackageV1EndImagePackageBaseFrame AsEndImagePackageBaseFrame()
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
        /// <summary>
        /// Returns null because an end-image-package frame is not an end-file frame.
        /// </summary>
        public IAfsReadDfuPackageV1EndFileBaseFrame AsEndFileBaseFrame()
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
    }
}
