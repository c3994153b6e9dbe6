/*
 * Decodes and builds the 18-byte EndScript record of a read DFU package. The record is control
 * byte 0x15, DfuId at offset 1 and BlockCrc at offset 5 (four bytes each), seven zero bytes, then
 * a two-byte Crc at offset 16. The constructor decodes through FromBytes and keeps the input
 * segment for GetBytes. ArrayFromBytes cuts a buffer into consecutive records, and ToBytes writes
 * the same layout from plain values.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRINOZO.Common.Extensions.System;

    public partial class AfsReadDfuPackageV1EndScriptFrame : IAfsReadDfuPackageV1EndScriptFrame
    {
        /// <summary>
        /// Holds the caller's segment as given. It refers to the same array, so GetBytes shows any
        /// later change to that array's contents.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
        /// <summary>
        /// Always EndScript, whatever the input. FromBytes has already thrown if the first byte was
        /// not 0x15.
        /// </summary>
        public DfuControlParcelsV1 ControlByte { get; } = DfuControlParcelsV1.EndScript;

        public AfsReadDfuPackageV1EndScriptFrame(ArraySegment<byte> rawBytes)
        {
            // Decoding runs before any field is set, so a record with a wrong control byte leaves
            // no half-built frame.
            var frame = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            DfuId = frame.DfuId;
            BlockCrc = frame.BlockCrc;
            Crc = frame.Crc;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(DfuId, nameof(DfuId), uint.MinValue, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BlockCrc, nameof(BlockCrc), uint.MinValue, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Crc, nameof(Crc), ushort.MinValue, ushort.MaxValue);
        }

        public uint DfuId { get; }
        public uint BlockCrc { get; }
        public ushort Crc { get; }

        public static IReadOnlyList<byte> ToBytes(uint dfuId, uint blockCrc, ushort crc)
        {
            var bytes = new List<byte>();
            // 0x15 is the value FromBytes checks at offset 0.
            bytes.AddRange(0x15.ToBigEndianBytes(1));
            bytes.AddRange(dfuId.ToBigEndianBytes(4));
            bytes.AddRange(blockCrc.ToBigEndianBytes(4));
            // These seven zero bytes fill offsets 9 to 15, which puts the Crc at offset 16, where
            // FromBytes reads it.
            bytes.AddRange(new byte[7]);
            bytes.AddRange(crc.ToBigEndianBytes(2));
            // The sizes 1+4+4+7+2 already add up to 18, so this padding only applies if the fields
            // above are made shorter.
            if (bytes.Count < 18)
            {
                bytes.AddRange(new byte[18 - bytes.Count]);
            }

            return bytes;
        }

        public static (uint DfuId, uint BlockCrc, ushort Crc) FromBytes(ArraySegment<byte> bytes)
        {
            // Only the first byte is checked, and offsets 9 to 15 are never read. The Crc read at
            // offset 16 needs a segment of at least 18 bytes.
            if (bytes.Array[bytes.Offset] != (byte)0x15)
                throw new PiccoloProtocolCommandException("Unexpected controlByte value");
            var dfuId = bytes.GetUInt32(1, true);
            var blockCrc = bytes.GetUInt32(5, true);
            var crc = bytes.GetUInt16(16, true);
            return (dfuId, blockCrc, crc);
        }

        public static IAfsReadDfuPackageV1EndScriptFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // The array length comes from integer division. For example, 40 bytes give 40/18 = 2
            // frames, and the last 4 bytes are left out by the break below.
            var frames = new AfsReadDfuPackageV1EndScriptFrame[bytes.Count / 18];
            var counter = 0;
            int i;
            for (i = 0; i < bytes.Count; i += 18)
            {
                if (bytes.Count - i < 18) break;
                // Each frame is a view into the same array at Offset+i, and a bad control byte in
                // any record throws out of the whole call.
                frames[counter++] = new AfsReadDfuPackageV1EndScriptFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 18));
            }


            return frames;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            var other = obj as AfsReadDfuPackageV1EndScriptFrame;
            if (other == null)
                return false;
            // Compares decoded values only, so two frames cut from different buffers with equal
            // fields are equal.
            return ControlByte == other.ControlByte && DfuId == other.DfuId && BlockCrc == other.BlockCrc && Crc == other.Crc;
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so each field's hash is multiplied by 397 and
            // the results are XORed together.
            return 0 ^ ControlByte.GetHashCode() * 397 ^ DfuId.GetHashCode() * 397 ^ BlockCrc.GetHashCode() * 397 ^ Crc.GetHashCode() * 397;
        }
    }
}
