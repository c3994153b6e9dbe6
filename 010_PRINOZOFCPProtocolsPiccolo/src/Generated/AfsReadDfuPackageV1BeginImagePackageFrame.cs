/*
 * Reads and writes one 18-byte DFU package record that opens an image package. The record holds a
 * control byte, a 32-bit DFU id, a major and a minor version byte and a 16-bit CRC, with reserved
 * bytes between them. The constructor runs FromBytes on a segment and keeps both the parsed values
 * and the segment itself. ToBytes builds the same layout from values. ArrayFromBytes cuts a buffer
 * into consecutive 18-byte slices and constructs one frame per slice. Of the As… methods, only the
 * two image-package ones return this, and all others return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// FCP Specification for frame AFS Read DFU Package Frame BEGIN_IMG_PKG
    /// </summary>
    public class AfsReadDfuPackageV1BeginImagePackageFrame : IAfsReadDfuPackageV1BeginImagePackageFrame
    {
        /// <summary>
        /// The segment given to the constructor, kept without copying. Later writes to the caller's
        /// array show up through GetBytes but not in the already parsed properties.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
        #region IAfsReadDfuPackageV1BaseFrame
        /// <summary>
        /// Gets the BEGIN_IMG_PKG Type
        /// </summary>
        public DfuControlParcelsV1 ControlByte { get; } = DfuControlParcelsV1.BeginImagePackage;
        #endregion
        /// <summary>
        /// Parsing runs first, so a segment whose first byte is not BeginImagePackage throws
        /// PiccoloProtocolCommandException before any property is set. The segment needs the full
        /// 18 bytes, because FromBytes reads as far as the CRC at offset 16.
        /// </summary>
        public AfsReadDfuPackageV1BeginImagePackageFrame(ArraySegment<byte> rawBytes)
        {
            var values = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            DfuId = values.Item1;
            VersionMajor = values.Item2;
            VersionMinor = values.Item3;
            Crc = values.Item4;
            DfuId.ThrowIfOutOfBounds(nameof(DfuId), System.UInt32.MinValue, System.UInt32.MaxValue);
            VersionMajor.ThrowIfOutOfBounds(nameof(VersionMajor), System.Byte.MinValue, System.Byte.MaxValue);
            VersionMinor.ThrowIfOutOfBounds(nameof(VersionMinor), System.Byte.MinValue, System.Byte.MaxValue);
            Crc.ThrowIfOutOfBounds(nameof(Crc), System.UInt16.MinValue, System.UInt16.MaxValue);
        }

        /// <summary>
        /// Gets the Dfu ID
        /// </summary>
        public uint DfuId { get; }

        /// <summary>
        /// Gets the Major verision number
        /// </summary>
        public byte VersionMajor { get; }

        /// <summary>
        /// Gets the Minor version number
        /// </summary>
        public byte VersionMinor { get; }

        /// <summary>
        /// Gets the CRC value
        /// </summary>
        public ushort Crc { get; }

        /// <summary>
        /// With DfuId taking four bytes, the fields land at offsets 0, 1, 9, 10 and 16, the same
        /// offsets FromBytes reads, for 18 bytes in all. The reserved runs are written as zeros.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(uint dfuId, byte versionMajor, byte versionMinor, ushort crc)
        {
            var res = new List<byte>();
            // controlByte
            res.AddRange(((int) DfuControlParcelsV1.BeginImagePackage).ToBigEndianBytes(1));
            // dfuId
            res.AddRange(dfuId.ToBigEndianBytes());
            // resv
            res.AddRange(new byte[4]);
            // versionMajor
            res.AddRange(versionMajor.ToBigEndianBytes(1));
            // versionMinor
            res.AddRange(versionMinor.ToBigEndianBytes(1));
            // resv
            res.AddRange(new byte[5]);
            // crc
            res.AddRange(crc.ToBigEndianBytes(2));
            // Pads with zeros up to the fixed record size of 18 if the appended fields come out
            // shorter. A longer list would be returned unchanged.
            if (res.Count < 18)
            {
                res.AddRange(new byte[18 - res.Count]);
            }
            return res;
        }

        /// <summary>
        /// Reads each field at a fixed offset from the segment's Offset. Single bytes are taken
        /// straight from the underlying array, and the 32- and 16-bit fields go through the
        /// GetUInt32/GetUInt16 helpers. Reserved bytes 5–8 and 11–15 are never read, so their
        /// contents cannot change the result.
        /// </summary>
        public static (uint dfuId, byte versionMajor, byte versionMinor, ushort crc) FromBytes(ArraySegment<byte> bytes)
        {
            // Any byte value is cast to the enum, including one with no named member. It reaches
            // the comparison below and is rejected unless it equals BeginImagePackage.
            var controlByte = (DfuControlParcelsV1)bytes.Array[bytes.Offset];
            if (controlByte != DfuControlParcelsV1.BeginImagePackage)
            {
                throw new PiccoloProtocolCommandException($"Unexpected controlByte value");
            }
            var dfuId = bytes.GetUInt32(1);
            // Offset 9 comes after the control byte (1), DfuId (4) and four reserved bytes.
            var versionMajor = bytes.Array[bytes.Offset + 9];
            var versionMinor = bytes.Array[bytes.Offset + 10];
            var crc = bytes.GetUInt16(16);
            return (dfuId, versionMajor, versionMinor, crc);
        }

        /// <summary>
        /// Gives each record its own segment over the same array, so no bytes are copied. The
        /// result length is Count / 18 rounded down: 40 bytes yield 2 frames, and the 4 trailing
        /// bytes are dropped. One slice with a wrong control byte throws, and then no array is
        /// returned at all.
        /// </summary>
        public static IAfsReadDfuPackageV1BeginImagePackageFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            var res = new AfsReadDfuPackageV1BeginImagePackageFrame[bytes.Count / 18];
            var i = 0;
            for (var offset = 0; offset < bytes.Count; offset += 18)
            {
                // Stops at a trailing partial record, which keeps i within the array sized by
                // Count / 18. An empty segment skips the loop and returns an empty array.
                if (bytes.Count - offset < 18) break;
                res[i++] = new AfsReadDfuPackageV1BeginImagePackageFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + offset, 18));
            }
            return res;
        }

        /// <summary>
        /// Compares the control byte and parsed fields only. Two frames whose bytes differ only in
        /// reserved positions are therefore equal. The is test also accepts instances of a derived
        /// class.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is AfsReadDfuPackageV1BeginImagePackageFrame frame)) return false;
            return Equals(ControlByte, frame.ControlByte) && Equals(DfuId, frame.DfuId) && Equals(VersionMajor, frame.VersionMajor) && Equals(VersionMinor, frame.VersionMinor) && Equals(Crc, frame.Crc);
        }

        /// <summary>
        /// Multiplication binds tighter than XOR, so each field's hash is multiplied by 397 and the
        /// products are XORed together. The unchecked block lets the products wrap instead of
        /// throwing. It uses the same fields as Equals, so equal frames get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return 0 ^ ControlByte.GetHashCode() * 397 ^ DfuId.GetHashCode() * 397 ^ VersionMajor.GetHashCode() * 397 ^ VersionMinor.GetHashCode() * 397 ^ Crc.GetHashCode() * 397;
            }
        }

        public override string ToString()
        {
            var str = new System.Text.StringBuilder("AfsReadDfuPackageV1BeginImagePackageFrame(");
            str.Append($"ControlByte: {ControlByte}");
            str.Append($", DfuId: {DfuId}");
            str.Append($", VersionMajor: {VersionMajor}");
            str.Append($", VersionMinor: {VersionMinor}");
            str.Append($", Crc: {Crc}");
            str.Append(")");
            return str.ToString();
        }

        #region IAfsReadDfuPackageV1BeginImagePackageFrame
        /// <summary>
        /// Returns the received segment, not bytes rebuilt by ToBytes, so reserved bytes come back
        /// exactly as they arrived.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        #endregion
        #region IAfsReadDfuPackageV1BaseFrame
        /// <summary>
        /// Each As… method returns this when the frame is of that kind and null otherwise. Callers
        /// holding the base interface test for null instead of casting.
        /// </summary>
        public IAfsReadDfuPackageV1BeginImagePackageFrame AsBeginImagePackageFrame()
        {
            return this;
        }

        public IAfsReadDfuPackageV1BeginFileFrame AsBeginFileFrame()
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
        #endregion
        #region IAfsReadDfuPackageV1BeginImagePackageBaseFrame
        /// <summary>
        /// The same null-or-this pattern for the base-frame interfaces, where only the
        /// image-package one returns this.
        /// </summary>
        public IAfsReadDfuPackageV1BeginImagePackageBaseFrame AsBeginImagePackageBaseFrame()
        {
            return this;
        }

        public IAfsReadDfuPackageV1BeginFileBaseFrame AsBeginFileBaseFrame()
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
        #endregion
    }
}
