/*
 * Holds one default-format record from the log reply: four 32-bit values and a memory-target id,
 * decoded from a record of up to 20 bytes. FromBytes reads each field only when the record is long
 * enough, ToBytes writes the same layout back padded to 20 bytes, and ArrayFromBytes cuts a buffer
 * into equal records. The major and minor numbers supplied by the response decide whether
 * AsFormatInfoFrame may reinterpret the same raw bytes as a format-info frame.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadImageSegmentLogV1DefaultFrame : IAfsReadImageSegmentLogV1DefaultFrame, IAfsReadImageSegmentLogV1DefaultBaseFrame, IAfsReadImageSegmentLogV1BaseFrame, IAfsReadImageSegmentLogV1Frame
    {
        /// <summary>
        /// View over the record bytes passed in, kept so that AsFormatInfoFrame and GetBytes can
        /// reuse them without copying.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
        /// <summary>
        /// Versions of the enclosing response, used only to decide whether a format-info reading is
        /// allowed.
        /// </summary>
        private readonly byte _major;
        private readonly byte _minor;

        public AfsReadImageSegmentLogV1DefaultFrame(byte major, byte minor, ArraySegment<byte> rawBytes)
        {
            _major = major;
            _minor = minor;
            var fields = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            Id = fields.id;
            Address = fields.address;
            Size = fields.size;
            Hash = fields.hash;
            SpaceId = fields.spaceId;
            Id.ThrowIfOutOfBounds(nameof(Id), (uint)0x00000000, (uint)0xffffffff);
            Address.ThrowIfOutOfBounds(nameof(Address), (uint)0x00000000, (uint)0xffffffff);
            Size.ThrowIfOutOfBounds(nameof(Size), (uint)0x00000000, (uint)0xffffffff);
            Hash.ThrowIfOutOfBounds(nameof(Hash), (uint)0x00000000, (uint)0xffffffff);
        }

        public uint Id { get; }

        public uint Address { get; }

        public uint Size { get; }

        public uint Hash { get; }

        public MemoryTargetIdsV1 SpaceId { get; }

        /// <summary>
        /// Layout is id at 0, address at 4, size at 8, hash at 12, a reserved zero at 16 and space
        /// id at 17. Since 18 bytes are written first, padding always brings the result to exactly
        /// 20.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(uint id, uint address, uint size, uint hash, MemoryTargetIdsV1 spaceId)
        {
            var contents = new List<byte>();
            contents.AddRange(id.ToBigEndianBytes(4));
            contents.AddRange(address.ToBigEndianBytes(4));
            contents.AddRange(size.ToBigEndianBytes(4));
            contents.AddRange(hash.ToBigEndianBytes(4));
            contents.Add(0x00); // Reserved
            contents.AddRange(((int)spaceId).ToBigEndianBytes(1));

            if (contents.Count < 20)
            {
                contents.AddRange(new byte[20 - contents.Count]);
            }

            return contents;
        }

        /// <summary>
        /// Short records decode missing fields as zeros rather than throwing. With 10 bytes, id and
        /// address are read, while size, hash and space id come out 0. Byte 16 is never read.
        /// </summary>
        public static (uint id, uint address, uint size, uint hash, MemoryTargetIdsV1 spaceId) FromBytes(ArraySegment<byte> bytes)
        {
            var id = bytes.Count < 4 ? (uint)0 : bytes.GetUInt32(0);
            var address = bytes.Count < 8 ? (uint)0 : bytes.GetUInt32(4);
            var size = bytes.Count < 12 ? (uint)0 : bytes.GetUInt32(8);
            var hash = bytes.Count < 16 ? (uint)0 : bytes.GetUInt32(12);
            var spaceId = (MemoryTargetIdsV1)(bytes.Count >= 18 ? bytes.Array[17 + bytes.Offset] : 0);

            return (id, address, size, hash, spaceId);
        }

        /// <summary>
        /// The frame count is bytes.Count / numBytesPerFrame. So 45 bytes at 20 per frame give two
        /// frames and the last 5 bytes are ignored, and a value of zero throws
        /// DivideByZeroException.
        /// </summary>
        public static IAfsReadImageSegmentLogV1DefaultFrame[] ArrayFromBytes(byte major, byte minor, ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            var arr = new AfsReadImageSegmentLogV1DefaultFrame[bytes.Count / numBytesPerFrame];
            int ix = 0;

            for (int i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                if (bytes.Count - i < numBytesPerFrame)
                {
                    // Finish early if there are not enough bytes left to read a complete frame
                    break;
                }
                ArraySegment<byte> seg;
                // Records shorter than 20 bytes are copied into a zeroed 20-byte buffer, so the
                // frame always sees 20 bytes and missing tail bytes read as zero. Longer records
                // stay views over the input array.
                if (numBytesPerFrame < 20)
                {
                    var newArr = new byte[20];
                    Array.Copy(bytes.Array, bytes.Offset + i, newArr, 0, numBytesPerFrame);
                    seg = new ArraySegment<byte>(newArr);
                }
                else
                {
                    seg = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }
                arr[ix++] = new AfsReadImageSegmentLogV1DefaultFrame(major, minor, seg);
            }

            return arr;
        }

        #region Debug print
        /// <summary>
        /// Compares decoded fields only. Frames whose reserved or padding bytes differ still
        /// compare equal, and the stored major and minor are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            var compareTo = obj as AfsReadImageSegmentLogV1DefaultFrame;
            if (compareTo == null) return false;
            return Id.Equals(compareTo.Id) &&
                Address.Equals(compareTo.Address) &&
                Size.Equals(compareTo.Size) &&
                Hash.Equals(compareTo.Hash) &&
                SpaceId.Equals(compareTo.SpaceId);
        }

        /// <summary>
        /// Combines the same fields that Equals compares, so equal frames hash alike.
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
                hashCode ^= SpaceId.GetHashCode() * 397;
                return hashCode;
            }
        }

        public override string ToString()
        {
            var strBuilder = new System.Text.StringBuilder("AfsReadImageSegmentLogV1DefaultFrame(");
            strBuilder.Append($"Id: {Id}");
            strBuilder.Append($", Address: {Address}");
            strBuilder.Append($", Size: {Size}");
            strBuilder.Append($", Hash: {Hash}");
            strBuilder.Append($", SpaceId: {SpaceId}");
            strBuilder.Append(")");

            return strBuilder.ToString();
        }
        #endregion

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        public IAfsReadImageSegmentLogV1DefaultFrame AsDefaultFrame()
        {
            return this;
        }

        /// <summary>
        /// Only a major 1, minor 1 response allows the reinterpretation. It re-decodes the stored
        /// raw bytes and returns null instead of throwing if that fails.
        /// </summary>
        public IAfsReadImageSegmentLogV1FormatInfoFrame AsFormatInfoFrame()
        {
            if ((_major != 1) || (_minor != 1))
            {
                return null;
            }
            try
            {
                var frame = new AfsReadImageSegmentLogV1FormatInfoFrame(_rawBytes);
                return frame;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public IAfsReadImageSegmentLogV1DefaultBaseFrame AsDefaultBaseFrame()
        {
            return this;
        }

        /// <summary>
        /// Always null for this frame type, even when AsFormatInfoFrame would succeed.
        /// </summary>
        public IAfsReadImageSegmentLogV1FormatInfoBaseFrame AsFormatInfoBaseFrame()
        {
            return null;
        }
    }
}
