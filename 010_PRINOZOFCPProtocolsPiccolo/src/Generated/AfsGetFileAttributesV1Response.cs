/*
 * Decodes the fixed 17-byte file header record returned for the attributes request and keeps its
 * fields as read-only properties. The constructor calls FromBytes, which checks the length byte,
 * reads every field at fixed big-endian offsets and reports any bytes past the record through
 * remainingBytes. The constructor then trims its stored raw bytes to the part it consumed and
 * checks the 16-bit and 24-bit fields against their ranges. ToBytes writes the same layout with a
 * length byte of 16.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implementation of the Response from the AfsGetFileAttributesV1 command
    /// </summary>
    internal class AfsGetFileAttributesV1Response : IAfsGetFileAttributesV1Response
    {
        /// <summary>
        /// Holds only the bytes this record consumed, so GetBytes and ToString leave out any record
        /// that follows.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public AfsGetFileAttributesV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var response = FromBytes(rawBytes, out remainingBytes);

            // When more data follows, the kept length is remainingBytes.Offset minus
            // rawBytes.Offset, which relies on remainingBytes being a slice of the same array;
            // with len 16 that gives 17 bytes. Otherwise the whole input is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Length = response.len;
            Id = response.id;
            TypeId = response.typeId;
            Locator = response.locator;
            FileLength = response.fileLength;
            Last = response.last;
            Failsafe = response.failsafe;
            Backup = response.backup;
            Log = response.log;
            Preservable = response.preservable;
            RecordSize = response.recordSize;
            Major = response.major;
            Minor = response.minor;
            Crc = response.crc;

            Id.ThrowIfOutOfBounds(nameof(Id), 0, ushort.MaxValue);
            // 16777215 is the largest unsigned 24-bit value, matching the three bytes each of
            // these fields takes on the wire.
            Locator.ThrowIfOutOfBounds(nameof(Locator), 0, 16777215);
            FileLength.ThrowIfOutOfBounds(nameof(FileLength), 0, 16777215);
            Crc.ThrowIfOutOfBounds(nameof(Crc), 0, ushort.MaxValue);
        }

        public byte Length { get; }
        public ushort Id { get; }
        public FileTypeIds TypeId { get; }
        public uint Locator { get; }
        public uint FileLength { get; }
        public bool Last { get; }
        public bool Failsafe { get; }
        public bool Backup { get; }
        public bool Log { get; }
        public bool Preservable { get; }
        public byte RecordSize { get; }
        public byte Major { get; }
        public byte Minor { get; }
        public ushort Crc { get; }


        public static IReadOnlyList<byte> ToBytes(ushort id, 
            FileTypeIds typeId, 
            uint locator, 
            uint fileLength, 
            bool last, 
            bool failsafe, 
            bool backup, 
            bool log, 
            bool preservable, 
            byte recordSize, 
            byte major, 
            byte minor, 
            ushort crc)
        {
            var bytes = new List<byte>();
            // The length byte counts the bytes after itself: 2 id + 1 type + 3 locator + 3 file
            // length + flags + padding + record size + major + minor + 2 crc = 16, so the whole
            // record is 17 bytes.
            var length = (byte)16;
            bytes.Add(length);
            bytes.AddRange(id.ToBigEndianBytes(2));
            bytes.AddRange(((int) typeId).ToBigEndianBytes(1));
            bytes.AddRange(locator.ToBigEndianBytes(3));
            bytes.AddRange(fileLength.ToBigEndianBytes(3));
            
            // The flags share one byte in bits 0 to 4; for example, last and log both set give 1 +
            // 8 = 9 (0x09).
            var bools = (byte)0;

            if (last) bools |= (1 << 0); // 1
            if (failsafe) bools |= (1 << 1); // 2
            if (backup) bools |= (1 << 2); //4
            if (log) bools |= (1 << 3); //8
            if (preservable) bools |= (1 << 4); // 16
            
            bytes.Add(bools);
            bytes.Add(0); // padding_1
            bytes.Add(recordSize);
            bytes.Add(major);
            bytes.Add(minor);
            bytes.AddRange(crc.ToBigEndianBytes(2));

            if (bytes.Count < 17) bytes.AddRange(new byte[17 - bytes.Count]);

            return bytes;
        }

        public static (byte len, ushort id, FileTypeIds typeId, uint locator, uint fileLength, bool last, bool failsafe, bool backup, bool log, bool preservable, byte recordSize, byte major, byte minor, ushort crc) FromBytes(
            ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Rejects anything shorter than the full record before the length byte is read.
            if (bytes.Count < 17)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for AfsGetFileAttributesV1");
            }
            var len = bytes.Array[bytes.Offset];
            // The length byte must claim at least 16, and the input must really hold len + 1
            // bytes; a larger len such as 20 is accepted, and its extra bytes 17 to 20 are skipped
            // unread.
            if (len < 16 || bytes.Count < len + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for AfsGetFileAttributesV1");
            }

            var id = bytes.Count < 3 ? (ushort)0 : bytes.GetUInt16(1, isBigEndian: true);

            var typeId = (FileTypeIds)(bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : 0);

            var locator = bytes.Count < 7 ? 0 : bytes.GetUInt24(4, isBigEndian: true);

            var fileLength = bytes.Count < 10 ? 0 : bytes.GetUInt24(7, isBigEndian: true);

            // Byte 10 holds the five flags in the bit order ToBytes uses; byte 11 is padding and
            // is not read.
            var last = bytes.Count >= 11 && (bytes.Array[bytes.Offset + 10] & (1 << 0)) != 0;

            var failsafe = bytes.Count >= 11 && (bytes.Array[bytes.Offset + 10] & (1 << 1)) != 0;

            var backup = bytes.Count >= 11 && (bytes.Array[bytes.Offset + 10] & (1 << 2)) != 0;

            var log = bytes.Count >= 11 && (bytes.Array[bytes.Offset + 10] & (1 << 3)) != 0;

            var preservable = bytes.Count >= 11 && (bytes.Array[bytes.Offset + 10] & (1 << 4)) != 0;

            var recordSize = bytes.Count < 13 ? (byte)0 : bytes.Array[bytes.Offset + 12];

            var major = bytes.Count < 14 ? (byte)0 : bytes.Array[bytes.Offset + 13];

            var minor = bytes.Count < 15 ? (byte)0 : bytes.Array[bytes.Offset + 14];

            var crc = bytes.Count < 17 ? (ushort)0 : bytes.GetUInt16(15, isBigEndian: true);

            // The record ends at whichever is larger, 17 or len + 1: len 16 with 20 input bytes
            // leaves 3 remaining bytes from offset 17, while len 20 with 21 input bytes leaves the
            // empty segment.
            remainingBytes = (bytes.Count > Math.Max(17, len + 1)) ? bytes.Skip(Math.Max(17, len + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (len, id, typeId, locator, fileLength, last, failsafe, backup, log, preservable, recordSize, major, minor, crc);
        }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder("AfsGetFileAttributesV1Response(");
            sb.Append($"Length: {Length}");
            sb.Append($", Id: {Id}");
            sb.Append($", TypeId: {TypeId}");
            sb.Append($", Locator: {Locator}");
            sb.Append($", FileLength: {FileLength}");
            sb.Append($", Last: {Last}");
            sb.Append($", Failsafe: {Failsafe}");
            sb.Append($", Backup: {Backup}");
            sb.Append($", Log: {Log}");
            sb.Append($", Preservable: {Preservable}");
            sb.Append($", RecordSize: {RecordSize}");
            sb.Append($", Major: {Major}");
            sb.Append($", Minor: {Minor}");
            sb.Append($", Crc: {Crc}");
            // Hex dump of the consumed bytes only, as trimmed in the constructor.
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
