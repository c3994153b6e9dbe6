/*
 * Holds one format-info record from the log reply: the same four 32-bit values and memory-target
 * id as the default record, plus a format major and minor packed as the two 4-bit halves of byte
 * 16. FromBytes reads each field only when the record is long enough, ToBytes writes the layout
 * back padded to 20 bytes, and ArrayFromBytes cuts a buffer into equal records. The response
 * decoder builds this frame for major 1, minor 1 replies. The As methods let callers ask for
 * either frame shape and return null for the default shape.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadImageSegmentLogV1FormatInfoFrame : IAfsReadImageSegmentLogV1FormatInfoFrame, IAfsReadImageSegmentLogV1FormatInfoBaseFrame, IAfsReadImageSegmentLogV1BaseFrame, IAfsReadImageSegmentLogV1Frame
    {
        /// <summary>
        /// View over the record bytes given to the constructor; GetBytes returns it as is, sharing
        /// the caller's array.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public AfsReadImageSegmentLogV1FormatInfoFrame(ArraySegment<byte> rawBytes)
        {
            var fields = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            Id = fields.id;
            Address = fields.address;
            Size = fields.size;
            Hash = fields.hash;
            FormatMinor = fields.formatMinor;
            FormatMajor = fields.formatMajor;
            SpaceId = fields.spaceId;
            Id.ThrowIfOutOfBounds(nameof(Id), (uint)0x00000000, (uint)0xffffffff);
            Address.ThrowIfOutOfBounds(nameof(Address), (uint)0x00000000, (uint)0xffffffff);
            Size.ThrowIfOutOfBounds(nameof(Size), (uint)0x00000000, (uint)0xffffffff);
            Hash.ThrowIfOutOfBounds(nameof(Hash), (uint)0x00000000, (uint)0xffffffff);
            // Both format numbers come from a single nibble, so FromBytes can only yield 0 to 15
            // and these checks pass for any decoded record.
            FormatMinor.ThrowIfOutOfBounds(nameof(FormatMinor), (byte)0x00, (byte)0x0f);
            FormatMajor.ThrowIfOutOfBounds(nameof(FormatMajor), (byte)0x00, (byte)0x0f);
        }

        public uint Id { get; }

        public uint Address { get; }

        public uint Size { get; }

        public uint Hash { get; }

        public byte FormatMinor { get; }

        public byte FormatMajor { get; }

        public MemoryTargetIdsV1 SpaceId { get; }

        /// <summary>
        /// Byte 16 packs formatMinor in the low four bits and formatMajor in the high four, so
        /// minor 3 and major 2 give 0x23. Callers must keep formatMinor under 16, since nothing
        /// here masks it and higher values would set bits in the major half.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(uint id, uint address, uint size, uint hash, byte formatMinor, byte formatMajor, MemoryTargetIdsV1 spaceId)
        {
            var contents = new List<byte>();
            contents.AddRange(id.ToBigEndianBytes(4));
            contents.AddRange(address.ToBigEndianBytes(4));
            contents.AddRange(size.ToBigEndianBytes(4));
            contents.AddRange(hash.ToBigEndianBytes(4));
            byte v0 = 0x00;
            v0 |= formatMinor;
            v0 |= (byte)(formatMajor << 4);
            contents.Add(v0);
            contents.AddRange(((int)spaceId).ToBigEndianBytes(1));

            // Exactly 18 bytes are written above, so this always adds two zero bytes.
            if (contents.Count < 20)
            {
                contents.AddRange(new byte[20 - contents.Count]);
            }

            return contents;
        }

        /// <summary>
        /// Short records decode missing fields as zero instead of throwing; a 17-byte record has
        /// both format numbers but space id 0. A byte 0x45 at offset 16 gives formatMinor 5 and
        /// formatMajor 4.
        /// </summary>
        public static (uint id, uint address, uint size, uint hash, byte formatMinor, byte formatMajor, MemoryTargetIdsV1 spaceId) FromBytes(ArraySegment<byte> bytes)
        {
            var id = bytes.Count < 4 ? (uint)0 : bytes.GetUInt32(0);
            var address = bytes.Count < 8 ? (uint)0 : bytes.GetUInt32(4);
            var size = bytes.Count < 12 ? (uint)0 : bytes.GetUInt32(8);
            var hash = bytes.Count < 16 ? (uint)0 : bytes.GetUInt32(12);
            var formatMinor = bytes.Count < 17 ? (byte)0 : (byte)(bytes.Array[16 + bytes.Offset] & (byte)0x00f);
            var formatMajor = bytes.Count < 17 ? (byte)0 : (byte)((bytes.Array[16 + bytes.Offset] & (byte)0x0f0) >> 4);
            var spaceId = (MemoryTargetIdsV1)(bytes.Count >= 18 ? bytes.Array[17 + bytes.Offset] : 0);

            return (id, address, size, hash, formatMinor, formatMajor, spaceId);
        }

        /// <summary>
        /// The frame count is bytes.Count / numBytesPerFrame, and any partial tail is dropped. For
        /// example, 60 bytes at 18 per frame give three frames, each copied into a zero-filled
        /// 20-byte buffer because 18 is under 20.
        /// </summary>
        public static IAfsReadImageSegmentLogV1FormatInfoFrame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            var arr = new AfsReadImageSegmentLogV1FormatInfoFrame[bytes.Count / numBytesPerFrame];
            int ix = 0;

            for (int i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                if (bytes.Count - i < numBytesPerFrame)
                {
                    // Finish early if there are not enough bytes left to read a complete frame
                    break;
                }
                ArraySegment<byte> seg;
                if (numBytesPerFrame < 20)
                {
                    var newArr = new byte[20];
                    Array.Copy(bytes.Array, bytes.Offset + i, newArr, 0, numBytesPerFrame);
                    seg = new ArraySegment<byte>(newArr);
                }
                else
                {
                    // Records of 20 bytes or more are not copied. The frame keeps a view into the
                    // input array, and any bytes beyond 20 appear in GetBytes but are not decoded.
                    seg = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }
                arr[ix++] = new AfsReadImageSegmentLogV1FormatInfoFrame(seg);
            }

            return arr;
        }

        #region Debug print
        /// <summary>
        /// Compares the seven decoded fields only, so raw bytes beyond them do not affect equality.
        /// A default frame never equals a format-info frame, because the cast yields null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            var compareTo = obj as AfsReadImageSegmentLogV1FormatInfoFrame;
            if (compareTo == null) return false;
            return Id.Equals(compareTo.Id) &&
                Address.Equals(compareTo.Address) &&
                Size.Equals(compareTo.Size) &&
                Hash.Equals(compareTo.Hash) &&
                FormatMinor.Equals(compareTo.FormatMinor) &&
                FormatMajor.Equals(compareTo.FormatMajor) &&
                SpaceId.Equals(compareTo.SpaceId);
        }

        /// <summary>
        /// Combines the same seven fields that Equals compares, so equal frames hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                hashCode ^= Id.GetHashCode() * 397;
                hashCode ^= Address.GetHashCode() * 397;
                hashCode ^= Size.GetHashCode() * 397;
                hashCode ^= Hash.GetHashCode() * 397;
                hashCode ^= FormatMinor.GetHashCode() * 397;
                hashCode ^= FormatMajor.GetHashCode() * 397;
                hashCode ^= SpaceId.GetHashCode() * 397;
                return hashCode;
            }
        }

        public override string ToString()
        {
            var strBuilder = new System.Text.StringBuilder("AfsReadImageSegmentLogV1FormatInfoFrame(");
            strBuilder.Append($"Id: {Id}");
            strBuilder.Append($", Address: {Address}");
            strBuilder.Append($", Size: {Size}");
            strBuilder.Append($", Hash: {Hash}");
            strBuilder.Append($", FormatMinor: {FormatMinor}");
            strBuilder.Append($", FormatMajor: {FormatMajor}");
            strBuilder.Append($", SpaceId: {SpaceId}");
            strBuilder.Append(")");

            return strBuilder.ToString();
        }
        #endregion

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        public IAfsReadImageSegmentLogV1FormatInfoFrame AsFormatInfoFrame()
        {
            return this;
        }

        /// <summary>
        /// Always null here. This object offers only the format-info views, whereas the default
        /// frame can try to reinterpret itself as format-info.
        /// </summary>
        public IAfsReadImageSegmentLogV1DefaultFrame AsDefaultFrame()
        {
            return null;
        }

        public IAfsReadImageSegmentLogV1FormatInfoBaseFrame AsFormatInfoBaseFrame()
        {
            return this;
        }

        public IAfsReadImageSegmentLogV1DefaultBaseFrame AsDefaultBaseFrame()
        {
            return null;
        }
    }
}
