/*
 * Decodes and builds the 18-byte EndScriptPackage record, whose control byte is 0x12. It carries
 * DfuId at offset 1, PackageDataCrc at offset 5, zero filler at offsets 9 to 15, and a two-byte
 * Crc at offset 16. The constructor decodes the values first and then keeps the raw segment that
 * GetBytes returns. ToBytes writes the layout and ArrayFromBytes splits a buffer into records.
 * Equality and hashing use only the decoded fields.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRINOZO.Common.Extensions.System;

    public partial class AfsReadDfuPackageV1EndScriptPackageFrame : IAfsReadDfuPackageV1EndScriptPackageFrame
    {
        /// <summary>
        /// The segment is stored without copying. Writing into its array afterwards changes what
        /// GetBytes returns but not the decoded properties.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
        /// <summary>
        /// Fixed to EndScriptPackage. Construction cannot succeed unless the first byte is 0x12.
        /// </summary>
        public DfuControlParcelsV1 ControlByte { get; } = DfuControlParcelsV1.EndScriptPackage;

        public AfsReadDfuPackageV1EndScriptPackageFrame(ArraySegment<byte> rawBytes)
        {
            // FromBytes throws PiccoloProtocolCommandException on a wrong control byte, before the
            // segment or any property is stored.
            var frame = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            DfuId = frame.DfuId;
            PackageDataCrc = frame.PackageDataCrc;
            Crc = frame.Crc;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(DfuId, nameof(DfuId), uint.MinValue, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(PackageDataCrc, nameof(PackageDataCrc), uint.MinValue, uint.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Crc, nameof(Crc), ushort.MinValue, ushort.MaxValue);
        }

        public uint DfuId { get; }
        public uint PackageDataCrc { get; }
        public ushort Crc { get; }

        public static IReadOnlyList<byte> ToBytes(uint dfuId, uint packageDataCrc, ushort crc)
        {
            var bytes = new List<byte>();
            // 0x12 must match the value FromBytes checks. Otherwise bytes from ToBytes could not
            // be decoded again.
            bytes.AddRange(0x12.ToBigEndianBytes(1));
            bytes.AddRange(dfuId.ToBigEndianBytes(4));
            bytes.AddRange(packageDataCrc.ToBigEndianBytes(4));
            // Seven zero bytes move the Crc from offset 9 to offset 16. 1+4+4+7 = 16, and 16 is
            // the offset FromBytes reads.
            bytes.AddRange(new byte[7]);
            bytes.AddRange(crc.ToBigEndianBytes(2));
            // With 18 bytes already written this adds nothing. It only pads if the layout above is
            // made shorter than 18 bytes.
            if (bytes.Count < 18)
            {
                bytes.AddRange(new byte[18 - bytes.Count]);
            }

            return bytes;
        }

        public static (uint DfuId, uint PackageDataCrc, ushort Crc) FromBytes(ArraySegment<byte> bytes)
        {
            // Only the control byte is validated. The filler bytes are ignored, and the segment
            // must reach offset 17 for the Crc read.
            if (bytes.Array[bytes.Offset] != (byte)0x12)
                throw new PiccoloProtocolCommandException("Unexpected controlByte value");
            var dfuId = bytes.GetUInt32(1, true);
            var packageDataCrc = bytes.GetUInt32(5, true);
            var crc = bytes.GetUInt16(16, true);
            return (dfuId, packageDataCrc, crc);
        }

        public static IAfsReadDfuPackageV1EndScriptPackageFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // With 54 bytes this makes 3 slots, and with 17 bytes an empty array. Any tail shorter
            // than 18 bytes is dropped by the break.
            var frames = new AfsReadDfuPackageV1EndScriptPackageFrame[bytes.Count / 18];
            var counter = 0;
            int i;
            for (i = 0; i < bytes.Count; i += 18)
            {
                if (bytes.Count - i < 18) break;
                // Every slice covers exactly 18 bytes of the caller's array, starting at Offset
                // plus a multiple of 18.
                frames[counter++] = new AfsReadDfuPackageV1EndScriptPackageFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 18));
            }


            return frames;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            var other = obj as AfsReadDfuPackageV1EndScriptPackageFrame;
            if (other == null)
                return false;
            // The raw bytes are not compared. Frames decoded from different buffers are equal when
            // all four fields match.
            return ControlByte == other.ControlByte && DfuId == other.DfuId && PackageDataCrc == other.PackageDataCrc && Crc == other.Crc;
        }

        public override int GetHashCode()
        {
            // Each field hash is multiplied by 397 before the XORs, because multiplication binds
            // tighter than XOR.
            return 0 ^ ControlByte.GetHashCode() * 397 ^ DfuId.GetHashCode() * 397 ^ PackageDataCrc.GetHashCode() * 397 ^ Crc.GetHashCode() * 397;
        }
    }
}
