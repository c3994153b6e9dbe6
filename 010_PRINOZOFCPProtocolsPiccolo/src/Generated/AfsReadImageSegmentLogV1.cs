/*
 * Reads and writes a response made of a six-byte header followed by records of the size the header
 * announces. The header holds the record count, the record size, a major version byte and a minor
 * version byte. Each record carries four 32-bit fields, a filler byte and a memory space id in a
 * 20-byte layout. The response's FromBytes checks the length and the major version, then hands the
 * record area to ArrayFromBytes, which cuts it into frames. Any bytes after the record area go
 * back to the caller as remainingBytes. The ToBytes methods write the same layout in the other
 * direction.
 */
#pragma warning disable 109, 114, 219, 429, 168, 162

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Text;
    using PRINOZO.Common.Extensions.System;
    
    internal class AfsReadImageSegmentLogV1Frame : IAfsReadImageSegmentLogV1Frame
    {
        private readonly ArraySegment<byte> _rawBytes;
        
        public AfsReadImageSegmentLogV1Frame(ArraySegment<byte> rawBytes)
        {
            // Parsing runs first; the segment is stored as given and GetBytes returns it.
            var messageTuple = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            Id = messageTuple.id;
            Address = messageTuple.address;
            Size = messageTuple.size;
            Hash = messageTuple.hash;
            SpaceId = messageTuple.spaceId;
            Id.ThrowIfOutOfBounds(nameof(Id), uint.MinValue, uint.MaxValue);
            Address.ThrowIfOutOfBounds(nameof(Address), uint.MinValue, uint.MaxValue);
            Size.ThrowIfOutOfBounds(nameof(Size), uint.MinValue, uint.MaxValue);
            Hash.ThrowIfOutOfBounds(nameof(Hash), uint.MinValue, uint.MaxValue);
        }
        
        public uint Id { get; }
        
        public uint Address { get; }
        
        public uint Size { get; }
        
        public uint Hash { get; }
        
        public MemoryTargetIdsV1 SpaceId { get; }
        
        public static IReadOnlyList<byte> ToBytes(uint id, uint address, uint size, uint hash, MemoryTargetIdsV1 spaceId)
        {
            // Output layout: bytes 0–15 hold the four 32-bit fields in order, byte 16 is a zero
            // filler and byte 17 is the space id.
            var bytes = new List<byte>();
            
            // Id
            bytes.AddRange(id.ToBigEndianBytes(4));
            
            // Address
            bytes.AddRange(address.ToBigEndianBytes(4));
            
            // Size
            bytes.AddRange(size.ToBigEndianBytes(4));
            
            // Hash
            bytes.AddRange(hash.ToBigEndianBytes(4));
            
            // Dummy
            bytes.Add(0x00);
            
            // SpaceId
            bytes.AddRange(((int)spaceId).ToBigEndianBytes(1));
            
            // Only four bytes per field, one filler byte and one space id byte are written above,
            // 18 bytes in all when each ToBigEndianBytes call returns the count it is asked for,
            // so two zero bytes are added to reach 20.
            if (bytes.Count < 20)
            {
                bytes.AddRange(new byte[20 - bytes.Count]);
            }
            
            return bytes;
        }
        
        public static (uint id, uint address, uint size, uint hash, MemoryTargetIdsV1 spaceId) FromBytes(ArraySegment<byte> bytes)
        {
            // A field whose bytes lie past the end of the segment reads as zero, so a short
            // segment still parses. For example, with 12 bytes, hash and spaceId both come out as
            // 0.
            var id = bytes.Count < 4 ? 0U : bytes.GetUInt32(0, true);
            var address = bytes.Count < 8 ? 0U : bytes.GetUInt32(4, true);
            var size = bytes.Count < 12 ? 0U : bytes.GetUInt32(8, true);
            var hash = bytes.Count < 16 ? 0U : bytes.GetUInt32(12, true);
            // Byte 16 is skipped as the filler. The raw byte is cast to the enum unchecked, so a
            // value with no named member passes through as a number.
            var spaceId = (MemoryTargetIdsV1)(bytes.Count < 18 ? 0 : bytes.Array[bytes.Offset + 17]);
            return (id, address, size, hash, spaceId);
        }
        
        public static IAfsReadImageSegmentLogV1Frame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            if (numBytesPerFrame == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numBytesPerFrame), "Frame size must be greater than zero for AfsReadImageSegmentLogV1Frame");
            }

            // The array length is the count of whole frames. With 45 bytes and 20 bytes per frame
            // it holds 2, and the break below drops the last 5 bytes.
            var list = new IAfsReadImageSegmentLogV1Frame[bytes.Count / numBytesPerFrame];
            var i = 0;
            for (var x = 0; x < bytes.Count; x += numBytesPerFrame)
            {
                if (bytes.Count - x < numBytesPerFrame)
                {
                    break;
                }
                
                ArraySegment<byte> rawBytes;

                if (numBytesPerFrame < 20) // => is versioned frame content
                {
                    // A new zero-filled 20-byte buffer receives the record, so FromBytes reads any
                    // field beyond the record as zero. For example, a 16-byte record yields a
                    // SpaceId of 0. The frame keeps this padded copy, so its GetBytes returns 20
                    // bytes.
                    var absRawBytes = new byte[20];
                    Array.Copy(bytes.Array, bytes.Offset + x, absRawBytes, 0, numBytesPerFrame);
                    rawBytes = new ArraySegment<byte>(absRawBytes);
                }
                else
                {
                    // Records of 20 bytes or more are not copied. The frame keeps a view over the
                    // caller's array, so later writes to that array show through GetBytes.
                    rawBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + x, numBytesPerFrame);
                }

                list[i++] = new AfsReadImageSegmentLogV1Frame(rawBytes);
            }

            return list;
        }
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            
            if (!(obj is AfsReadImageSegmentLogV1Frame castObject))
            {
                return false;
            }
            
            // Only the parsed fields are compared. Two frames whose raw bytes differ, for example
            // in the filler or in padding beyond byte 19, still compare equal.
            return Equals(Id, castObject.Id) && Equals(Address, castObject.Address) && Equals(Size, castObject.Size) && Equals(Hash, castObject.Hash) && Equals(SpaceId, castObject.SpaceId);
        }
        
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
            var content = new StringBuilder("AfsReadImageSegmentLogV1Frame(");
            content.Append($"Id: {Id}");
            content.Append($", Address: {Address}");
            content.Append($", Size: {Size}");
            content.Append($", Hash: {Hash}");
            content.Append($", SpaceId: {SpaceId}");
            content.Append(")");
            return content.ToString();
        }
        
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
    
    internal class AfsReadImageSegmentLogV1Response : IAfsReadImageSegmentLogV1Response
    {
        /// <summary>
        /// FromBytes rejects any input whose major byte differs from this value, and ToBytes always
        /// writes this value.
        /// </summary>
        public static byte Major { get; } = 1;

        private readonly ArraySegment<byte> _rawBytes;
        
        public AfsReadImageSegmentLogV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var messageTuple = FromBytes(rawBytes, out remainingBytes);
            // When bytes follow the records, the stored segment is cut to the header plus the
            // records. Its length is taken as the difference between the offsets of the two
            // segments, which assumes remainingBytes lies in the same array as rawBytes.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            RecordsRead = messageTuple.recordsRead;
            RecordSize = messageTuple.recordSize;
            Minor = messageTuple.minor;
            Frame = messageTuple.frame;
            RecordsRead.ThrowIfOutOfBounds(nameof(RecordsRead), ushort.MinValue, ushort.MaxValue);
            RecordSize.ThrowIfOutOfBounds(nameof(RecordSize), ushort.MinValue, ushort.MaxValue);
            Minor.ThrowIfOutOfBounds(nameof(Minor), byte.MinValue, byte.MaxValue);
        }
        
        public ushort RecordsRead { get; }
        
        public ushort RecordSize { get; }
        
        public byte Minor { get; }
        
        public IReadOnlyList<IAfsReadImageSegmentLogV1Frame> Frame { get; }
        
        /// <summary>
        /// Each frame is written in the fixed 20-byte layout, whatever recordSize is passed. The
        /// header therefore matches the frame bytes only when recordSize is 20.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ushort recordsRead, ushort recordSize, byte minor, IReadOnlyList<IAfsReadImageSegmentLogV1Frame> frame)
        {
            var bytes = new List<byte>();
            
            // RecordsRead
            bytes.AddRange(recordsRead.ToBigEndianBytes(2));
            
            // RecordSize
            bytes.AddRange(recordSize.ToBigEndianBytes(2));
            
            // Major
            bytes.AddRange(((int)Major).ToBigEndianBytes(1));
            
            // Minor
            bytes.AddRange(minor.ToBigEndianBytes(1));
            
            foreach (var item in frame)
            {
                bytes.AddRange(AfsReadImageSegmentLogV1Frame.ToBytes(item.Id, item.Address, item.Size, item.Hash, item.SpaceId));
            }
            
            if (bytes.Count < 4)
            {
                bytes.AddRange(new byte[4 - bytes.Count]);
            }
            
            return bytes;
        }
        
        public static (ushort recordsRead, ushort recordSize, byte minor, IReadOnlyList<IAfsReadImageSegmentLogV1Frame> frame) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The six header bytes are required; fewer throws before any field is read.
            if (bytes.Count < 6)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for AfsReadImageSegmentLogV1");
            }

            var recordsRead = bytes.GetUInt16(0, true);
            var recordSize = bytes.GetUInt16(2, true);
            var major = bytes.Array[bytes.Offset + 4];
            if (major != Major)
            {
                throw new AfsReadImageSegmentMajorVersionException(major);
            }
            var minor = bytes.Array[bytes.Offset + 5];
            // The multiplication is done in long because two ushort maxima give 65535 × 65535 =
            // 4,294,836,225, which does not fit in an int.
            var frameBytesLength = (long)recordSize * recordsRead;
            if (frameBytesLength > bytes.Count - 6)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the announced number of record bytes for AfsReadImageSegmentLogV1");
            }
            // A recordSize of 0 makes ArrayFromBytes throw, even when recordsRead is 0. The slice
            // holds exactly recordsRead × recordSize bytes, so ArrayFromBytes returns recordsRead
            // frames.
            var frame = AfsReadImageSegmentLogV1Frame.ArrayFromBytes((new ArraySegment<byte>(bytes.Array, bytes.Offset + 6, (int)frameBytesLength)), recordSize);
            // Leftover bytes start right after the records. For example, with 2 records of 20
            // bytes in a 50-byte input, the records fill bytes 6–45 and the last 4 bytes are
            // returned. An input of exactly 46 bytes returns the empty array.
            remainingBytes = bytes.Count > 6 + frame.Length * recordSize ? bytes.Skip(6 + frame.Length * recordSize) : PiccoloProtocolExtensions.EmptyByteArray;
            return (recordsRead, recordSize, minor, frame);
        }
        
        public override string ToString()
        {
            return ToString(true);
        }
        
        public string ToString(bool includeFrames)
        {
            var content = new StringBuilder("AfsReadImageSegmentLogV1Response(");
            content.Append($"RecordsRead: {RecordsRead}");
            content.Append($", RecordSize: {RecordSize}");
            content.Append($", Major: {Major}");
            content.Append($", Minor: {Minor}");
            if (includeFrames)
            {
                // Each frame is printed on its own line after the frame count.
                content.AppendLine($", Frame: {Frame.Count}");
                for (var i = 0; i < Frame.Count; ++i)
                {
                    content.Append($"[{i}]: ");
                    content.AppendLine(Frame[i].ToString());
                }
            }

            // The hex dump covers the stored header and record bytes, without any leftover bytes.
            content.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            
            content.Append(")");
            
            return content.ToString();
        }
        
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
