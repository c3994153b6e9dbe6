/*
 * Reads and writes one 18-byte DFU package record that begins an NVM block copy. The record holds
 * a control byte, a 32-bit DFU id, a length and a target address, one reserved byte, a
 * target-space id, a flags byte and a 16-bit CRC. The constructor parses a segment through
 * FromBytes and keeps the segment for GetBytes. ToBytes produces the same layout from values, and
 * ArrayFromBytes turns a buffer of back-to-back records into frames. Only AsBeginNvmBlockCopyFrame
 * and AsBeginNvmBlockCopyBaseFrame return this; every other As… method returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// FCP Specification for frame AFS Read DFU Package Frame BEGIN_NVM_BLOCK_CPY
    /// </summary>
    public class AfsReadDfuPackageV1BeginNvmBlockCopyFrame : IAfsReadDfuPackageV1BeginNvmBlockCopyFrame
    {
        /// <summary>
        /// Holds the constructor's segment as given, a view into the caller's array rather than a
        /// copy. Changes to that array later show through GetBytes while the parsed properties keep
        /// their old values.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
        #region IAfsReadDfuPackageV1BaseFrame
        /// <summary>
        /// Gets the BEGIN_NVM_BLOCK_CPY Type
        /// </summary>
        public DfuControlParcelsV1 ControlByte { get; } = DfuControlParcelsV1.BeginNvmBlockCopy;
        #endregion
        /// <summary>
        /// FromBytes runs before any assignment, so a wrong control byte throws
        /// PiccoloProtocolCommandException and no property is set. The segment must span the full
        /// 18 bytes for the CRC read at offset 16. TargetSpace and Flags get no bound check here.
        /// </summary>
        public AfsReadDfuPackageV1BeginNvmBlockCopyFrame(ArraySegment<byte> rawBytes)
        {
            var values = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            DfuId = values.Item1;
            Length = values.Item2;
            TargetAddress = values.Item3;
            TargetSpace = values.Item4;
            Flags = values.Item5;
            Crc = values.Item6;
            DfuId.ThrowIfOutOfBounds(nameof(DfuId), System.UInt32.MinValue, System.UInt32.MaxValue);
            Length.ThrowIfOutOfBounds(nameof(Length), System.UInt32.MinValue, System.UInt32.MaxValue);
            TargetAddress.ThrowIfOutOfBounds(nameof(TargetAddress), System.UInt32.MinValue, System.UInt32.MaxValue);
            Crc.ThrowIfOutOfBounds(nameof(Crc), System.UInt16.MinValue, System.UInt16.MaxValue);
        }

        /// <summary>
        /// Gets the DFU ID
        /// </summary>
        public uint DfuId { get; }

        /// <summary>
        /// Gets the Encoded length of the block
        /// </summary>
        public uint Length { get; }

        /// <summary>
        /// Gets the End address is start address + length
        /// </summary>
        public uint TargetAddress { get; }

        /// <summary>
        /// Gets the Identifier of the target
        /// </summary>
        public DfuNvmBlockTargetIdsV1 TargetSpace { get; }

        /// <summary>
        /// Gets the LSB: Skip the update if set (and the block exists already); MSB: Recalculate the CRC
        /// </summary>
        public byte Flags { get; }

        /// <summary>
        /// Gets the CRC value
        /// </summary>
        public ushort Crc { get; }

        /// <summary>
        /// With each 32-bit field taking four bytes, the layout is control byte at 0, DfuId at 1,
        /// Length at 5, TargetAddress at 9, one zero byte at 13, TargetSpace at 14, Flags at 15 and
        /// CRC at 16. That totals 18 bytes and mirrors the offsets FromBytes reads.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(uint dfuId, uint length, uint targetAddress, DfuNvmBlockTargetIdsV1 targetSpace, byte flags, ushort crc)
        {
            var res = new List<byte>();
            // controlByte
            res.AddRange(((int) DfuControlParcelsV1.BeginNvmBlockCopy).ToBigEndianBytes(1));
            // dfuId
            res.AddRange(dfuId.ToBigEndianBytes());
            // length
            res.AddRange(length.ToBigEndianBytes());
            // targetAddress
            res.AddRange(targetAddress.ToBigEndianBytes());
            // resv_1
            res.Add((byte)0);
            // targetSpace
            res.AddRange(((int) targetSpace).ToBigEndianBytes(1));
            // flags
            res.Add(flags);
            // crc
            res.AddRange(crc.ToBigEndianBytes(2));
            // Pads with zeros to the 18-byte record size when the fields come out shorter. A list
            // already at or above 18 bytes is returned as built.
            if (res.Count < 18)
            {
                res.AddRange(new byte[18 - res.Count]);
            }
            return res;
        }

        /// <summary>
        /// Decodes fields at fixed offsets counted from the segment's Offset. One-byte fields are
        /// read straight from the underlying array, and the wider ones go through
        /// GetUInt32/GetUInt16. The reserved byte at offset 13 is ignored.
        /// </summary>
        public static (uint dfuId, uint length, uint targetAddress, DfuNvmBlockTargetIdsV1 targetSpace, byte flags, ushort crc) FromBytes(ArraySegment<byte> bytes)
        {
            // The raw byte is cast to the enum before comparing. An unnamed value still reaches
            // the check and is rejected unless it equals BeginNvmBlockCopy.
            var controlByte = (DfuControlParcelsV1)bytes.Array[bytes.Offset];
            if (controlByte != DfuControlParcelsV1.BeginNvmBlockCopy)
            {
                throw new PiccoloProtocolCommandException($"Unexpected controlByte value");
            }
            var dfuId = bytes.GetUInt32(1);
            // Each 32-bit field follows the previous one by four bytes: 1 + 4 = 5 for Length, 5 +
            // 4 = 9 for TargetAddress.
            var length = bytes.GetUInt32(5);
            var targetAddress = bytes.GetUInt32(9);
            // The byte is cast with no check that it names a defined DfuNvmBlockTargetIdsV1
            // member. An unnamed value is kept as is and prints as its number in ToString.
            var targetSpace = (DfuNvmBlockTargetIdsV1)bytes.Array[bytes.Offset + 14];
            // Kept as the raw byte. No individual bit is tested or split out in this class.
            var flags = bytes.Array[bytes.Offset + 15];
            var crc = bytes.GetUInt16(16);
            return (dfuId, length, targetAddress, targetSpace, flags, crc);
        }

        /// <summary>
        /// Each frame receives its own 18-byte segment over the shared array, so nothing is copied.
        /// The result length is Count / 18 rounded down: 54 bytes give 3 frames, while 60 bytes
        /// give 3 frames and drop 6 bytes. If any slice has a wrong control byte, the exception
        /// propagates and no array is returned.
        /// </summary>
        public static IAfsReadDfuPackageV1BeginNvmBlockCopyFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            var res = new AfsReadDfuPackageV1BeginNvmBlockCopyFrame[bytes.Count / 18];
            var i = 0;
            for (var offset = 0; offset < bytes.Count; offset += 18)
            {
                // Ends the loop at a trailing partial record so i never passes the array length
                // from Count / 18. A zero-length segment returns an empty array.
                if (bytes.Count - offset < 18) break;
                res[i++] = new AfsReadDfuPackageV1BeginNvmBlockCopyFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + offset, 18));
            }
            return res;
        }

        /// <summary>
        /// Checks the control byte and the six parsed fields, ignoring the reserved byte at offset
        /// 13. The is pattern also matches derived classes.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is AfsReadDfuPackageV1BeginNvmBlockCopyFrame frame)) return false;
            return Equals(ControlByte, frame.ControlByte) && Equals(DfuId, frame.DfuId) && Equals(Length, frame.Length) && Equals(TargetAddress, frame.TargetAddress) && Equals(TargetSpace, frame.TargetSpace) && Equals(Flags, frame.Flags) && Equals(Crc, frame.Crc);
        }

        /// <summary>
        /// Each field hash is multiplied by 397 before the XOR, since * binds tighter than ^. The
        /// unchecked block lets overflow wrap. The fields are the same ones Equals compares, which
        /// keeps equal frames hashing alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return 0 ^ ControlByte.GetHashCode() * 397 ^ DfuId.GetHashCode() * 397 ^ Length.GetHashCode() * 397 ^ TargetAddress.GetHashCode() * 397 ^ TargetSpace.GetHashCode() * 397 ^ Flags.GetHashCode() * 397 ^ Crc.GetHashCode() * 397;
            }
        }

        /// <summary>
        /// TargetSpace and ControlByte print as enum names when defined and as numbers otherwise.
        /// Flags prints as a decimal byte.
        /// </summary>
        public override string ToString()
        {
            var str = new System.Text.StringBuilder("AfsReadDfuPackageV1BeginNvmBlockCopyFrame(");
            str.Append($"ControlByte: {ControlByte}");
            str.Append($", DfuId: {DfuId}");
            str.Append($", Length: {Length}");
            str.Append($", TargetAddress: {TargetAddress}");
            str.Append($", TargetSpace: {TargetSpace}");
            str.Append($", Flags: {Flags}");
            str.Append($", Crc: {Crc}");
            str.Append(")");
            return str.ToString();
        }

        #region IAfsReadDfuPackageV1BeginNvmBlockCopyFrame
        /// <summary>
        /// Hands back the original segment, so the reserved byte is returned exactly as received
        /// instead of the zero ToBytes would write.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        #endregion
        #region IAfsReadDfuPackageV1BaseFrame
        /// <summary>
        /// Returns this because the frame is a block-copy frame. The remaining As… methods return
        /// null, so a non-null result tells callers on the base interface which kind they hold.
        /// </summary>
        public IAfsReadDfuPackageV1BeginNvmBlockCopyFrame AsBeginNvmBlockCopyFrame()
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
        #region IAfsReadDfuPackageV1BeginNvmBlockCopyBaseFrame
        /// <summary>
        /// The same pattern on the base-frame interfaces. Only the block-copy variant is non-null.
        /// </summary>
        public IAfsReadDfuPackageV1BeginNvmBlockCopyBaseFrame AsBeginNvmBlockCopyBaseFrame()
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
