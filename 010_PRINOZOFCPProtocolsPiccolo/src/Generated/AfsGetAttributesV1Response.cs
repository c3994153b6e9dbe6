/*
 * Decodes and encodes the 17-byte reply to the AFS get-attributes request. The reply is a length
 * byte followed by file id, type, 24-bit locator and file length, a flag byte, a zero byte, record
 * size, major and minor version, and a 16-bit CRC, with all multi-byte fields big-endian. The
 * constructor runs FromBytes, copies its fields to properties, range-checks them and keeps a view
 * of just the consumed bytes for GetBytes and the hex dump in ToString. ToBytes writes the same
 * layout FromBytes reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
	internal class AfsGetAttributesV1Response : IAfsGetAttributesV1Response {
		private readonly ArraySegment<byte> _rawBytes;

		public AfsGetAttributesV1Response(
			ArraySegment<byte> rawBytes,
			out ArraySegment<byte> remainingBytes) {

			var (
				length, id, typeId,
				locator, fileLength, last,
				failsafe,
				(
					backup, log, preservable,
					recordSize, major, minor,
					crc
				)
			) = FromBytes(rawBytes, out remainingBytes);

			// No copy is made: the kept bytes are a new segment over rawBytes.Array running from
			// rawBytes.Offset up to where the remainder starts.
			_rawBytes = remainingBytes.Count > 0
				? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
				: rawBytes;

			this.Id = id;
			this.TypeId = typeId;
			this.Locator = locator;
			this.FileLength = fileLength;
			this.Last = last;
			this.Failsafe = failsafe;
			this.Backup = backup;
			this.Log = log;
			this.Preservable = preservable;
			this.RecordSize = recordSize;
			this.Major = major;
			this.Minor = minor;
			this.Crc = crc;
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(Id, nameof(Id), ushort.MinValue, ushort.MaxValue);
			// Locator and FileLength travel as three bytes each, so values are limited to
			// 0..0xFFFFFF.
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(Locator, nameof(Locator), 0u, 0xFFFFFFu);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(FileLength, nameof(FileLength), 0u, 0xFFFFFFu);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(Crc, nameof(Crc), ushort.MinValue, ushort.MaxValue);
		}

		public byte Length { get; }
		public UInt16 Id { get; }
		public FileTypeIds TypeId { get; }
		public UInt32 Locator { get; }
		public UInt32 FileLength { get; }
		public Boolean Last { get; }
		public Boolean Failsafe { get; }
		public Boolean Backup { get; }
		public Boolean Log { get; }
		public Boolean Preservable { get; }
		public Byte RecordSize { get; }
		public Byte Major { get; }
		public Byte Minor { get; }
		public UInt16 Crc { get; }

		public static IReadOnlyList<byte> ToBytes(
			UInt16 id,
			FileTypeIds typeId,
			UInt32 locator,
			UInt32 fileLength,
			Boolean last,
			Boolean failsafe,
			Boolean backup,
			Boolean log,
			Boolean preservable,
			Byte recordSize,
			Byte major,
			Byte minor,
			UInt16 crc) {

			var bytes = new List<byte>();
			// The length byte is 16, the number of bytes after it; together with the length byte
			// the fields total 17 bytes.
			byte length = 16;
			bytes.Add(length);
			bytes.AddRange(id.ToBigEndianBytes(2));
			bytes.AddRange(((Int32)typeId).ToBigEndianBytes(1));
			bytes.AddRange(locator.ToBigEndianBytes(3));
			bytes.AddRange(fileLength.ToBigEndianBytes(3));
			// Flag bits, lowest first: 0x01 last, 0x02 failsafe, 0x04 backup, 0x08 log, 0x10
			// preservable. The byte after the flags is written as zero and skipped by FromBytes.
			byte flags = 0x00;
			if (last) flags |= 0x01;
			if (failsafe) flags |= 0x02;
			if (backup) flags |= 0x04;
			if (log) flags |= 0x08;
			if (preservable) flags |= 0x10;
			bytes.Add(flags);
			bytes.Add((byte)0x00);
			bytes.Add(recordSize);
			bytes.Add(major);
			bytes.Add(minor);
			bytes.AddRange(crc.ToBigEndianBytes(2));
			if(bytes.Count < 17) bytes.AddRange(new byte[17-bytes.Count]);

			return bytes;
		}

		public static (
			byte length, UInt16 id, FileTypeIds typeId,
			UInt32 locator, UInt32 fileLength,
			Boolean last, Boolean failsafe,
			(
				Boolean backup, Boolean log, Boolean preservable,
				Byte recordSize, Byte major, Byte minor,
				UInt16 crc
			)
		) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
			// Two checks are made: the buffer must hold the full 17-byte layout, and the length
			// byte must be at least 16 and fit within the buffer. Because 17 bytes are then
			// guaranteed, the per-field count guards below always pass and every field is read.
			if (bytes.Count < 17)
				throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for AfsGetAttributesV1");
			var length = bytes.Array[bytes.Offset];
			if (length < 16 || bytes.Count < length + 1)
				throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for AfsGetAttributesV1");
			const bool bigEndian = true;
			var id = bytes.Count < 3 ? default :  bytes.GetUInt16(1, bigEndian);
			FileTypeIds typeId = (FileTypeIds)(bytes.Count >= 3 + 1 ? bytes.Array[bytes.Offset+3] : 0);
			var locator = bytes.Count < (3 + 4) ? default : bytes.GetUInt24(4, bigEndian);
			var fileLength = bytes.Count < (3 + 4 + 3) ? default : bytes.GetUInt24(7, bigEndian);
			// All five flags come from byte 10, each tested against its own bit.
			var last = bytes.Count >= (3 + 4 + 3 + 1) && (bytes.Array[bytes.Offset+10] & 0x01) != 0;
			var failsafe = bytes.Count >= (3 + 4 + 3 + 1) && (bytes.Array[bytes.Offset+10] & 0x02) != 0;
			var backup = bytes.Count >= (3 + 4 + 3 + 1) && (bytes.Array[bytes.Offset+10] & 0x04) != 0;
			var log = bytes.Count >= (3 + 4 + 3 + 1) && (bytes.Array[bytes.Offset+10] & 0x08) != 0;
			var preservable = bytes.Count >= (3 + 4 + 3 + 1) && (bytes.Array[bytes.Offset+10] & 0x10) != 0;
			var recordSize = bytes.Count < (3 + 4 + 3 + 1 + 1 + 1) ? default : bytes.Array[bytes.Offset+12];
			var major = bytes.Count < (3 + 4 + 3 + 1 + 1 + 1 + 1) ? default : bytes.Array[bytes.Offset+13];
			var minor = bytes.Count < (3 + 4 + 3 + 1 + 1 + 1 + 1 + 1) ? default : bytes.Array[bytes.Offset+14];
			var crc = bytes.Count < (3 + 4 + 3 + 1 + 1 + 1 + 1 + 1 + 2) ? default : bytes.GetUInt16(15, bigEndian);

			// The reply consumes the larger of 17 and length + 1 bytes, so a length above 16 also
			// consumes the extra bytes it counts; length 20 in a 25-byte buffer consumes 21 bytes
			// and leaves 4.
			remainingBytes = bytes.Count > Math.Max(17, (length + 1))
				? bytes.Skip(Math.Max(17, (length + 1)))
				: PiccoloProtocolExtensions.EmptyByteArray;
			return (
				length, id, typeId,
				locator, fileLength, last,
				failsafe, (
					backup, log, preservable,
					recordSize, major, minor,
					crc
				)
			);
		}

		public override string ToString() {
			var builder = new StringBuilder(nameof(AfsGetAttributesV1Response) + "(");
			builder.Append($"Length: {Length}");
			builder.Append($", Id: {Id}");
			builder.Append($", TypeId: {TypeId}");
			builder.Append($", Locator: {Locator}");
			builder.Append($", FileLength: {FileLength}");
			builder.Append($", Last: {Last}");
			builder.Append($", Failsafe: {Failsafe}");
			builder.Append($", Backup: {Backup}");
			builder.Append($", Log: {Log}");
			builder.Append($", Preservable: {Preservable}");
			builder.Append($", RecordSize: {RecordSize}");
			builder.Append($", Major: {Major}");
			builder.Append($", Minor: {Minor}");
			builder.Append($", Crc: {Crc}");
			// Appends the consumed reply bytes as space-separated hex.
			builder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");


			builder.Append(")");
			return builder.ToString();
		}

		public IReadOnlyList<byte> GetBytes() {
			return _rawBytes;
		}
	}
}
