/*
 * Decodes and encodes two fixed 18-byte DFU package frames: the BeginScript frame, with control
 * byte 19, and the BeginScriptPackage frame, with control byte 17. For each kind, the constructor
 * passes its byte segment to FromBytes. FromBytes checks the control byte and reads the fields at
 * fixed offsets, and the constructor keeps the segment for GetBytes. ToBytes builds the same
 * layout from plain values for sending. ArrayFromBytes cuts a buffer into consecutive 18-byte
 * segments and builds one frame from each. The As* methods let a caller holding a frame through
 * its interface find the concrete kind by testing for null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PRINOZO.Common.Extensions.System;

// ReSharper disable once CheckNamespace
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// AFS BeginScript command frame
    /// </summary>
    public class AfsReadDfuPackageV1BeginScriptFrame : IAfsReadDfuPackageV1BeginScriptFrame
    {
        /// <summary>
        /// View onto the caller's buffer holding this frame. GetBytes returns it unchanged, so it
        /// shows any later writes to that buffer, while the decoded properties keep the values read
        /// at construction.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
        
        /// <summary>
        /// Control parcel - BeginScript (19, 0x13)
        /// </summary>
        public DfuControlParcelsV1 ControlByte { get; } = DfuControlParcelsV1.BeginScript;

        /// <summary>
        /// Builds a frame from one segment of at least 18 bytes. FromBytes throws
        /// PiccoloProtocolCommandException if byte 0 is not 19, so no object is created for a
        /// segment of another frame kind.
        /// </summary>
        public AfsReadDfuPackageV1BeginScriptFrame(
            ArraySegment<byte> rawBytes
        )
        {
            // Decoding runs before anything is stored, so a bad control byte leaves no partly
            // built frame.
            var (dfuId, length, targetScriptId, crc) = FromBytes(rawBytes);

            _rawBytes = rawBytes;
            
            DfuId = dfuId;
            Length = length;
            TargetScriptId = targetScriptId;
            Crc = crc;

            DfuId.ThrowIfOutOfBounds(nameof(DfuId), uint.MinValue, uint.MaxValue);
            Length.ThrowIfOutOfBounds(nameof(Length), uint.MinValue, uint.MaxValue);
            TargetScriptId.ThrowIfOutOfBounds(nameof(TargetScriptId), ushort.MinValue, ushort.MaxValue);
            Crc.ThrowIfOutOfBounds(nameof(Crc), ushort.MinValue, ushort.MaxValue);
        }
        
        /// <summary>
        /// Unique DFU ID that applies to all package frames within a package set (Native 32-bit unsigned)
        /// </summary>
        public uint DfuId { get; }

        /// <summary>
        /// Declared script length, includes command combination format and EndScript frame, but excludes CRC bytes (Native 32-bit unsigned)
        /// </summary>
        public uint Length { get; }

        /// <summary>
        /// Target script ID (Big-endian 16-bit unsigned)
        /// </summary>
        public ushort TargetScriptId { get; }

        /// <summary>
        /// CRC calculated over target script ID and included command combination format (Big-endian 16-bit unsigned)
        /// </summary>
        public ushort Crc { get; }

        /// <summary>
        /// Convert the supplied values to binary serialized data
        /// </summary>
        /// <returns>Binary frame serialized value ready for transmit</returns>
        public static IReadOnlyList<byte> ToBytes(
            uint dfuId, 
            uint length, 
            ushort targetScriptId, 
            ushort crc)
        {
            // Layout built here, by byte offset: 0 control byte 19, 1-4 dfuId, 5-8 length, 9-12
            // zero, 13-14 targetScriptId, 15 zero, 16-17 crc. These match the offsets FromBytes
            // reads.
            var ms = new List<byte>();
            
            // The control byte takes a single byte, so the frame kind is fixed by byte 0 alone.
            ms.AddRange((19).ToBigEndianBytes(1));
            ms.AddRange((dfuId).ToBigEndianBytes(4));
            ms.AddRange((length).ToBigEndianBytes(4));
            ms.AddRange((new byte[4]));
            ms.AddRange((targetScriptId).ToBigEndianBytes(2));
            ms.Add(0);
            ms.AddRange((crc).ToBigEndianBytes(2));

            // The fields above sum to 1+4+4+4+2+1+2 = 18 bytes, so nothing is added with this
            // layout. The check holds the frame at the 18-byte size that FromBytes and
            // ArrayFromBytes expect.
            if (ms.Count < 18)
            {
                ms.AddRange(new byte[18 - ms.Count]);
            }
            
            return ms;
        }
        

        /// <summary>
        /// Convert the supplied binary serialized value to native value components
        /// </summary>
        /// <param name="bytes">Binary data</param>
        /// <returns>Values contained within the serialized binary</returns>
        public static (uint dfuId, uint length, ushort targetScriptId, ushort crc) FromBytes(
            ArraySegment<byte> bytes
        )
        {
            // Byte 0 is read from the underlying array at the segment's offset. The segment length
            // is not checked here, so callers must pass at least 18 bytes, as ArrayFromBytes does.
            var controlByte = bytes.Array[bytes.Offset];
            if (controlByte != (byte) 19)
            {
                throw new PiccoloProtocolCommandException("Unexpected controlByte value");
            }
            // Offsets are relative to the segment start: dfuId at 1, length at 5, targetScriptId
            // at 13, crc at 16. Bytes 9-12 and 15 are skipped and not checked.
            var dfuId = (uint) bytes.GetUInt32((1), true);
            var length = (uint) bytes.GetUInt32((5), true);
            var targetScriptId = (ushort) bytes.GetUInt16((13), true);
            var crc = (ushort) bytes.GetUInt16((16), true);
            return (dfuId, length, targetScriptId, crc);
        }
        
        /// <summary>
        /// Convert the supplied binary serialized data to multiple frames
        /// </summary>
        public static IAfsReadDfuPackageV1BeginScriptFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // One slot per whole frame. For example, a 40-byte buffer gives 40 / 18 = 2 frames,
            // and its last 4 bytes are ignored.
            var frames = new AfsReadDfuPackageV1BeginScriptFrame[bytes.Count / (18)];
            var index = 0;
            for (var i = 0; i < bytes.Count; i += 18)
            {
                // A trailing piece shorter than a frame ends the loop instead of being decoded, so
                // every slot in frames is filled.
                if (bytes.Count - i < 18)
                {
                    break;
                }

                // Each frame gets a segment over the same array, so the frames share the caller's
                // buffer. A wrong control byte in any frame makes the whole call throw.
                frames[index++] = new AfsReadDfuPackageV1BeginScriptFrame(new ArraySegment<byte>(
                    bytes.Array, bytes.Offset + i, 18
                ));
            }
            return frames;
        }
        
        /// <summary>
        /// Compares the decoded fields, not the raw segments. Two frames whose unread bytes (9-12
        /// and 15) differ still compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            // With obj typed as object, this is a reference check, a shortcut for the same
            // instance.
            if (this == obj)
            {
                return true;
            }
            if (!(obj is AfsReadDfuPackageV1BeginScriptFrame other))
            {
                return false;
            }
            // ControlByte is set by its initializer to the same value on every instance, so it
            // never decides the result; the four decoded fields do.
            return
                Equals(ControlByte, other.ControlByte) &&
                Equals(DfuId, other.DfuId) &&
                Equals(Length, other.Length) &&
                Equals(TargetScriptId, other.TargetScriptId) &&
                Equals(Crc, other.Crc);
        }
        
        /// <summary>
        /// Hashes the same fields Equals compares, so equal frames get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return 0
                ^ ControlByte.GetHashCode() * 397
                ^ DfuId.GetHashCode() * 397
                ^ Length.GetHashCode() * 397
                ^ TargetScriptId.GetHashCode() * 397
                ^ Crc.GetHashCode() * 397;
        }
        
        /// <summary>
        /// Lists every decoded field, for example AfsReadDfuPackageV1BeginScriptFrame(ControlByte:
        /// BeginScript, DfuId: 5, ...), with the enum shown by name.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("AfsReadDfuPackageV1BeginScriptFrame(");
            sb.Append($"ControlByte: {ControlByte}");
            sb.Append($", DfuId: {DfuId}");
            sb.Append($", Length: {Length}");
            sb.Append($", TargetScriptId: {TargetScriptId}");
            sb.Append($", Crc: {Crc}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// GetBytes
        /// </summary>
        /// <returns>Binary serialized value</returns>
        public IReadOnlyList<byte> GetBytes()
        {
            // ArraySegment<byte> serves directly as IReadOnlyList<byte>, so no copy is made. The
            // list covers exactly the segment given to the constructor, which is 18 bytes when it
            // came from ArrayFromBytes.
            return _rawBytes;
        }
        
        /// <summary>
        /// Each As* method returns this only for its own kind and its base kind, here BeginScript
        /// and BeginScriptBase, and null for every other kind. Callers test the result for null
        /// instead of casting.
        /// </summary>
        public IAfsReadDfuPackageV1BeginScriptFrame AsBeginScriptFrame() => this;
        
        public IAfsReadDfuPackageV1BeginFileFrame AsBeginFileFrame() => null;

        public IAfsReadDfuPackageV1BeginImagePackageFrame AsBeginImagePackageFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockFrame AsBeginNvmBlockFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockCopyFrame AsBeginNvmBlockCopyFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockDiffFrame AsBeginNvmBlockDiffFrame() => null;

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

        /// <summary>
        /// The base-frame variant for the same kind, and the only other As* method here that
        /// returns this.
        /// </summary>
        public IAfsReadDfuPackageV1BeginScriptBaseFrame AsBeginScriptBaseFrame() => this;
        
        public IAfsReadDfuPackageV1BeginFileBaseFrame AsBeginFileBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginImagePackageBaseFrame AsBeginImagePackageBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockBaseFrame AsBeginNvmBlockBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockCopyBaseFrame AsBeginNvmBlockCopyBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockDiffBaseFrame AsBeginNvmBlockDiffBaseFrame() => null;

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
    
    /// <summary>
    /// AFS BeginScriptPackage command frame
    /// </summary>
    public class AfsReadDfuPackageV1BeginScriptPackageFrame : IAfsReadDfuPackageV1BeginScriptPackageFrame
    {
        /// <summary>
        /// Same role as in the BeginScript frame: the caller's segment, kept for GetBytes.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
        
        /// <summary>
        /// Control parcel - BeginScriptPackage (17, 0x11)
        /// </summary>
        public DfuControlParcelsV1 ControlByte { get; } = DfuControlParcelsV1.BeginScriptPackage;

        /// <summary>
        /// Accepts only a segment whose byte 0 is 17. Any other control byte makes FromBytes throw
        /// before any field is set.
        /// </summary>
        public AfsReadDfuPackageV1BeginScriptPackageFrame(
            ArraySegment<byte> rawBytes
        )
        {
            var (dfuId, versionMajor, versionMinor, crc) = FromBytes(rawBytes);

            _rawBytes = rawBytes;
            
            DfuId = dfuId;
            VersionMajor = versionMajor;
            VersionMinor = versionMinor;
            Crc = crc;

            DfuId.ThrowIfOutOfBounds(nameof(DfuId), uint.MinValue, uint.MaxValue);
            VersionMajor.ThrowIfOutOfBounds(nameof(VersionMajor), byte.MinValue, byte.MaxValue);
            VersionMinor.ThrowIfOutOfBounds(nameof(VersionMinor), byte.MinValue, byte.MaxValue);
            Crc.ThrowIfOutOfBounds(nameof(Crc), ushort.MinValue, ushort.MaxValue);
        }
        
        /// <summary>
        /// Unique DFU ID that applies to all package frames within a package set (Native 32-bit unsigned)
        /// </summary>
        public uint DfuId { get; }

        /// <summary>
        /// Version information for this DFU (Native 8-bit unsigned)
        /// </summary>
        public byte VersionMajor { get; }

        /// <summary>
        /// Version information for this DFU (Native 8-bit unsigned)
        /// </summary>
        public byte VersionMinor { get; }

        /// <summary>
        /// CRC of all data following this frame (Big-endian 16-bit unsigned)
        /// </summary>
        public ushort Crc { get; }

        /// <summary>
        /// Convert the supplied values to binary serialized data
        /// </summary>
        /// <returns>Binary frame serialized value ready for transmit</returns>
        public static IReadOnlyList<byte> ToBytes(
            uint dfuId, 
            byte versionMajor, 
            byte versionMinor, 
            ushort crc)
        {
            // Layout: 0 control byte 17, 1-4 dfuId, 5-8 zero, 9 versionMajor, 10 versionMinor,
            // 11-15 zero, 16-17 crc. Unlike the BeginScript frame there is no length field, but
            // the total is the same 18 bytes.
            var ms = new List<byte>();
            
            ms.AddRange((17).ToBigEndianBytes(1));
            ms.AddRange((dfuId).ToBigEndianBytes(4));
            ms.AddRange((new byte[4]));
            ms.AddRange((versionMajor).ToBigEndianBytes(1));
            ms.AddRange((versionMinor).ToBigEndianBytes(1));
            ms.AddRange((new byte[5]));
            ms.AddRange((crc).ToBigEndianBytes(2));

            // Fields sum to 1+4+4+1+1+5+2 = 18, so no padding is added with this layout.
            if (ms.Count < 18)
            {
                ms.AddRange(new byte[18 - ms.Count]);
            }
            
            return ms;
        }
        

        /// <summary>
        /// Convert the supplied binary serialized value to native value components
        /// </summary>
        /// <param name="bytes">Binary data</param>
        /// <returns>Values contained within the serialized binary</returns>
        public static (uint dfuId, byte versionMajor, byte versionMinor, ushort crc) FromBytes(
            ArraySegment<byte> bytes
        )
        {
            // As in the BeginScript frame, the segment length is not checked, so it must hold at
            // least 18 bytes.
            var controlByte = bytes.Array[bytes.Offset];
            if (controlByte != (byte) 17)
            {
                throw new PiccoloProtocolCommandException("Unexpected controlByte value");
            }
            var dfuId = (uint) bytes.GetUInt32((1), true);
            // The one-byte version fields are read straight from the array at offsets 9 and 10
            // from the segment start, with no byte-order conversion.
            var versionMajor = (byte) bytes.Array[bytes.Offset + 9];
            var versionMinor = (byte) bytes.Array[bytes.Offset + 10];
            // The CRC sits at offset 16, the same place as in the BeginScript frame.
            var crc = (ushort) bytes.GetUInt16((16), true);
            return (dfuId, versionMajor, versionMinor, crc);
        }
        
        /// <summary>
        /// Convert the supplied binary serialized data to multiple frames
        /// </summary>
        public static IAfsReadDfuPackageV1BeginScriptPackageFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // Cuts at the same 18-byte stride. For example, 36 bytes give 2 frames, and 17 bytes
            // give an empty array.
            var frames = new AfsReadDfuPackageV1BeginScriptPackageFrame[bytes.Count / (18)];
            var index = 0;
            for (var i = 0; i < bytes.Count; i += 18)
            {
                if (bytes.Count - i < 18)
                {
                    break;
                }

                // Segments share the caller's array. A frame with another control byte stops the
                // whole call with an exception.
                frames[index++] = new AfsReadDfuPackageV1BeginScriptPackageFrame(new ArraySegment<byte>(
                    bytes.Array, bytes.Offset + i, 18
                ));
            }
            return frames;
        }
        
        /// <summary>
        /// Equality over the decoded values only, so the zero bytes 5-8 and 11-15 play no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            if (!(obj is AfsReadDfuPackageV1BeginScriptPackageFrame other))
            {
                return false;
            }
            return
                Equals(ControlByte, other.ControlByte) &&
                Equals(DfuId, other.DfuId) &&
                Equals(VersionMajor, other.VersionMajor) &&
                Equals(VersionMinor, other.VersionMinor) &&
                Equals(Crc, other.Crc);
        }
        
        /// <summary>
        /// Uses the same fields as Equals, which keeps the hash consistent with it.
        /// </summary>
        public override int GetHashCode()
        {
            return 0
                ^ ControlByte.GetHashCode() * 397
                ^ DfuId.GetHashCode() * 397
                ^ VersionMajor.GetHashCode() * 397
                ^ VersionMinor.GetHashCode() * 397
                ^ Crc.GetHashCode() * 397;
        }
        
        /// <summary>
        /// Lists the control byte by enum name, then each decoded field in layout order.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("AfsReadDfuPackageV1BeginScriptPackageFrame(");
            sb.Append($"ControlByte: {ControlByte}");
            sb.Append($", DfuId: {DfuId}");
            sb.Append($", VersionMajor: {VersionMajor}");
            sb.Append($", VersionMinor: {VersionMinor}");
            sb.Append($", Crc: {Crc}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// GetBytes
        /// </summary>
        /// <returns>Binary serialized value</returns>
        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the stored segment itself, not a copy.
            return _rawBytes;
        }
        
        /// <summary>
        /// Returns this for BeginScriptPackage and, further down, for BeginScriptPackageBase. Every
        /// other As* method here returns null.
        /// </summary>
        public IAfsReadDfuPackageV1BeginScriptPackageFrame AsBeginScriptPackageFrame() => this;
        
        public IAfsReadDfuPackageV1BeginFileFrame AsBeginFileFrame() => null;

        public IAfsReadDfuPackageV1BeginImagePackageFrame AsBeginImagePackageFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockFrame AsBeginNvmBlockFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockCopyFrame AsBeginNvmBlockCopyFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockDiffFrame AsBeginNvmBlockDiffFrame() => null;

        public IAfsReadDfuPackageV1BeginScriptFrame AsBeginScriptFrame() => null;
        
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

        public IAfsReadDfuPackageV1BeginScriptPackageBaseFrame AsBeginScriptPackageBaseFrame() => this;
        
        public IAfsReadDfuPackageV1BeginFileBaseFrame AsBeginFileBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginImagePackageBaseFrame AsBeginImagePackageBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockBaseFrame AsBeginNvmBlockBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockCopyBaseFrame AsBeginNvmBlockCopyBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockDiffBaseFrame AsBeginNvmBlockDiffBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginScriptBaseFrame AsBeginScriptBaseFrame() => null;
        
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
