/*
 * Decodes and encodes the AFS file-changed notification. Its wire form is a three-byte header (a
 * fixed first byte, subcommand 4, a length byte) followed by a big-endian 16-bit file id and a
 * one-byte file type. The constructor runs FromBytes, stores the decoded fields and keeps only the
 * consumed bytes, so GetBytes returns this notification alone. ToBytes builds the same six-byte
 * form, and the two CanDeserialize overloads let callers test a parsed notification or a raw
 * buffer before constructing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
	internal class AfsFileChangedV1Notification : IAfsFileChangedV1Notification {
		public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.AFS;
		public static byte SubcmdId { get; } = 4;
		private readonly IReadOnlyList<byte> _rawBytes;

		public AfsFileChangedV1Notification(
			IReadOnlyList<byte> rawBytes,
			out ArraySegment<byte> remainingBytes) {

			var (
				length, fileId,
				fileTypeId
			) = FromBytes(rawBytes, out remainingBytes);

			// When bytes follow this notification, remainingBytes.Offset is used as the consumed
			// count and that prefix is copied into a new array; otherwise the whole input is kept.
			_rawBytes = remainingBytes.Count <= 0
				? rawBytes
				: new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset);

			this.FileId = fileId;
			this.FileTypeId = fileTypeId;
			this.Length = length;
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(this.FileId, nameof(this.FileId), ushort.MinValue, ushort.MaxValue);
		}

		/// <summary>
		/// The length byte decoded from the header.
		/// </summary>
		public byte Length { get; }
		public ushort FileId { get; }
		public FileTypeIds FileTypeId { get; }

		public IReadOnlyList<byte> GetBytes() {
			return _rawBytes;
		}

		public static IReadOnlyList<byte> ToBytes(
			ushort fileId,
			FileTypeIds fileTypeId) {

			var bytes = new List<byte>();
			bytes.AddRange(1.ToBigEndianBytes(1));
			bytes.Add(SubcmdId);
			byte length = 3;
			bytes.Add(length);
			bytes.AddRange(fileId.ToBigEndianBytes(2));
			bytes.AddRange(((int)fileTypeId).ToBigEndianBytes(1));

			return bytes;
		}

		public static (
			byte length, ushort fileId,
			FileTypeIds fileTypeId
		) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes) {
			if (bytes[0] != 1) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			if (bytes[1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			var length = bytes[2];
			const bool bigEndian = true;
			// Short input decodes to zero instead of throwing: fewer than 5 bytes leaves fileId 0,
			// and fewer than 6 leaves the file type 0.
			var fileId = bytes.Count < (4 + 1) ? default : bytes.GetUInt16(3, bigEndian);
			FileTypeIds fileTypeId = (FileTypeIds)(bytes.Count >= (5 + 1) ? bytes[5] : 0);

			// The length byte counts the payload after the three header bytes; with length 3 and 8
			// input bytes, the last 2 bytes are returned as the remainder.
			remainingBytes = bytes.Count > length + 3
				? bytes.SliceArray(length + 3, bytes.Count - (length + 3))
				: PiccoloProtocolExtensions.EmptyByteArray;
			return (
				length, fileId,
				fileTypeId
			);
		}

		public static bool CanDeserialize(IPiccoloEventNotification notification) {
			if(notification.GroupId != PiccoloEventGroupId.AFS) return false;
			if(notification.EventId != SubcmdId) return false;
			// Four argument bytes are enough here, while the raw-buffer overload below needs six
			// because it also counts the header bytes.
			if(notification.ArgumentBytes.Count < 4) return false;

			return true;
		}

		public static bool CanDeserialize(IReadOnlyList<byte> bytes) {
			if(bytes.Count < 6) return false;
			if(bytes[0] != 1) return false;
			if(bytes[1] != SubcmdId) return false;

			return true;
		}

		public override string ToString() {
			var builder = new StringBuilder(nameof(AfsFileChangedV1Notification) + "(");
			builder.Append($"SubcmdId: {SubcmdId}");
			builder.Append($", Length: {Length}");
			builder.Append($", FileId: {FileId}");
			builder.Append($", FileTypeId: {FileTypeId}");

			builder.Append(")");
			return builder.ToString();
		}
	}
}
