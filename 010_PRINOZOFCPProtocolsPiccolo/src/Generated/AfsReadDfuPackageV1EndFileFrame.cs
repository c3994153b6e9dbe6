/*
 * Encodes and decodes the 18-byte end-file frame, which is tagged by control byte 29 and carries
 * DfuId, BlockCrc and Crc. ToBytes lays out the control byte, the two 4-byte values, seven zero
 * bytes and the trailing Crc. FromBytes checks the tag and reads the fields back from the matching
 * offsets. The constructor and ArrayFromBytes use FromBytes to wrap received segments, and keep
 * the caller's bytes for GetBytes. The As… methods return this for the end-file and end-file base
 * views and null for every other frame kind.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class AfsReadDfuPackageV1EndFileFrame : IAfsReadDfuPackageV1EndFileFrame
    {
        /// <summary>
        /// The fields fill exactly 18 bytes: 1 + 4 + 4 + 7 + 2.
        /// </summary>
        private const int PacketSize = 18;
        private readonly ArraySegment<byte> _rawBytes;
        /// <summary>
        /// Set by an initializer rather than from the bytes, so it is the same on all instances.
        /// FromBytes separately checks that the raw tag is 29.
        /// </summary>
        public DfuControlParcelsV1 ControlByte { get; } = DfuControlParcelsV1.EndFile;
        public AfsReadDfuPackageV1EndFileFrame(ArraySegment<byte> rawBytes)
        {
            // Decodes before anything is stored. A wrong control byte throws, so no instance is
            // created.
            var (dfuId, blockCrc, crc) = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            DfuId = dfuId;
            BlockCrc = blockCrc;
            Crc = crc;
            // The bounds are the full range of each property's type.
            DfuId.ThrowIfOutOfBounds(@"DfuId", uint.MinValue, uint.MaxValue);
            BlockCrc.ThrowIfOutOfBounds(@"BlockCrc", uint.MinValue, uint.MaxValue);
            Crc.ThrowIfOutOfBounds(@"Crc", ushort.MinValue, ushort.MaxValue);
        }
        public uint DfuId { get; }

        public uint BlockCrc { get; }

        public ushort Crc { get; }

        /// <summary>
        /// Byte layout: 0 is the control byte, 1–4 dfuId, 5–8 blockCrc, 9–15 zeros and 16–17 crc.
        /// Each field's width comes from the length argument passed to its helper.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(uint dfuId, uint blockCrc, ushort crc)
        {
            var bytes = new List<byte>();
            bytes.AddRange(IntExtensions.ToBigEndianBytes(29, 1));
            bytes.AddRange(UIntExtensions.ToBigEndianBytes(dfuId, 4));
            bytes.AddRange(UIntExtensions.ToBigEndianBytes(blockCrc, 4));
            // These seven reserved zero bytes put crc at offset 16, which is where FromBytes reads
            // it.
            bytes.AddRange(new byte[7]);
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes((ushort) crc, 2));
            // The fields already total 18 bytes, so this padding adds nothing unless the layout
            // changes.
            if (bytes.Count < PacketSize) bytes.AddRange(new byte[PacketSize - bytes.Count]);
            return bytes;
        }
        /// <summary>
        /// Reads only offsets 0, 1, 5 and 16. The reserved bytes 9 to 15 are not checked, so
        /// nonzero values there are accepted.
        /// </summary>
        public static (uint dfuId, uint blockCrc, ushort crc) FromBytes(ArraySegment<byte> bytes)
        {
            if (bytes.Array[bytes.Offset] != 29)
                throw new PiccoloProtocolCommandException("Unexpected controlByte value", null);
            var dfuId = bytes.GetUInt32(1, true);
            var blockCrc = bytes.GetUInt32(5, true);
            var crc = bytes.GetUInt16(16, true);
            return (dfuId, blockCrc, crc);
        }
        public static IAfsReadDfuPackageV1EndFileFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // Frame count is Count / 18. For example, 36 bytes give frames at offsets 0 and 18,
            // and 37 bytes give the same two frames with one byte left over.
            var results = new AfsReadDfuPackageV1EndFileFrame[bytes.Count / PacketSize];
            var resultsIndex = 0;
            for (var i = 0; i < bytes.Count; i += PacketSize)
            {
                // Skips a trailing remainder shorter than a full frame.
                if (bytes.Count - i < PacketSize) break;
                // Every slice shares the input array. One bad control byte throws and discards the
                // whole batch.
                results[resultsIndex++] = new AfsReadDfuPackageV1EndFileFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + i, PacketSize));
            }
            return results;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is AfsReadDfuPackageV1EndFileFrame o)) return false;
            // ControlByte is fixed, so equality rests on DfuId, BlockCrc and Crc. The raw bytes,
            // including the reserved ones, are not compared.
            return Equals(ControlByte, o.ControlByte)
                && Equals(DfuId, o.DfuId)
                && Equals(BlockCrc, o.BlockCrc)
                && Equals(Crc, o.Crc)
                ;
        }

        public override int GetHashCode()
        {
            // Starting from 0, each field's hash is multiplied by 397 and XORed into the result.
            // The unchecked block lets the products wrap instead of throwing.
            unchecked
            {
                var result = 0;
                result = result ^ (ControlByte.GetHashCode() * 397);
                result = result ^ (DfuId.GetHashCode() * 397);
                result = result ^ (BlockCrc.GetHashCode() * 397);
                result = result ^ (Crc.GetHashCode() * 397);
                return result;
            }
        }

        public override string ToString()
        {
            // Lists the control byte and the three decoded fields. The reserved bytes are not
            // shown.
            var result = new StringBuilder("AfsReadDfuPackageV1EndFileFrame(");
            result.Append($"ControlByte: {ControlByte}");
            result.Append($", DfuId: {DfuId}");
            result.Append($", BlockCrc: {BlockCrc}");
            result.Append($", Crc: {Crc}");
            result.Append(")");
            return result.ToString();
        }

        /// <summary>
        /// Returns the stored segment, which is a view over the caller's array rather than a copy.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        /// <summary>
        /// One of the two views that return this; the other is AsEndFileBaseFrame. Every other As
        /// method returns null, so callers branch on null.
        /// </summary>
        public IAfsReadDfuPackageV1EndFileFrame AsEndFileFrame()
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
        /// <summary>
        /// Base-frame counterpart of AsEndFileFrame; it also returns this.
        /// </summary>
        public IAfsReadDfuPackageV1EndFileBaseFrame AsEndFileBaseFrame()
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
        /// <summary>
        /// Returns null, like every view for a kind other than end file.
        /// </summary>
        public IAfsReadDfuPackageV1EmptyBaseFrame AsEmptyBaseFrame()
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
    }
}
