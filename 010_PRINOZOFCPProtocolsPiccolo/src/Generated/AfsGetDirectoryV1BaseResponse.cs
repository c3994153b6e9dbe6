/*
 * Decodes the reply to the AFS get-directory request: a big-endian 16-bit length, a 16-bit entry
 * count, then one three-byte frame per entry. FromBytes turns each frame into a log frame or a
 * default frame depending on its file-type byte. It also keeps a copy of the whole reply in
 * ResponseBytes and reports what follows through remainingBytes. The constructor stores these
 * results and keeps a view of the consumed bytes for GetBytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
	internal class AfsGetDirectoryV1BaseResponse : IAfsGetDirectoryV1BaseResponse {
		private readonly ArraySegment<byte> _rawBytes;

		public AfsGetDirectoryV1BaseResponse(
			ArraySegment<byte> rawBytes,
			out ArraySegment<byte> remainingBytes) {

			var (
				length, count,
				responseBytes, frames
			) = FromBytes(rawBytes, out remainingBytes);

			_rawBytes = remainingBytes.Count > 0
				? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
				: rawBytes;

			this.Length = length;
			this.Count = count;
			this.ResponseBytes = responseBytes;
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(Count, nameof(Count), ushort.MinValue, ushort.MaxValue);
			this.Frames = frames;
		}

		/// <summary>
		/// The length value decoded from the first two bytes of the response.
		/// </summary>
		public UInt16 Length { get; }
		public UInt16 Count { get; }
		public IReadOnlyList<Byte> ResponseBytes { get; }
		public IReadOnlyList<IAfsGetDirectoryV1BaseFrame> Frames { get; }

		/// <summary>
		/// Writes ResponseBytes back unchanged; since they already include the length and count
		/// prefix, no header is added.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> responseBytes) {
			var bytes = new List<byte>();
			bytes.AddRange(responseBytes);

			return bytes;
		}

		public static (
			UInt16 length, UInt16 count,
			IReadOnlyList<Byte> responseBytes, IReadOnlyList<IAfsGetDirectoryV1BaseFrame> frames
		) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
			const bool bigEndian = true;

			var length = bytes.GetUInt16(0, bigEndian);
			// The reply spans length + 2 bytes, since the length excludes its own two bytes. For
			// example, length 8 with count 2 covers the count field and two 3-byte frames, 10
			// bytes in all.
			if (bytes.Count < length)
				throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for AfsGetDirectoryV1");
			var count = bytes.Count < 4 ? default : bytes.GetUInt16(2, bigEndian);
			var responseBytes = bytes.TakeRange(0, length+2).ToArray();
			var frames = new List<IAfsGetDirectoryV1BaseFrame>();
			for (var i = 0; i < count; i++) {
				bool handled = false;
				// Frame i starts at byte 4 + 3i, so with count 2 the frames are bytes 4 to 6 and 7
				// to 9.
				var frameBytes = bytes
					.Skip(4 + (i * 3))
					.Take(3);
				// The third byte of a frame is its file type; Log entries get the log frame type,
				// and every other complete frame gets the default one.
				if (frameBytes.Count >= 3 && frameBytes.Array[frameBytes.Offset+2] == (Byte)FileTypeIds.Log) {
					frames.Add(new AfsGetDirectoryV1LogFrame(frameBytes));
					handled = true;
				}
				if (!handled && frameBytes.Count >= 3) {
					frames.Add(new AfsGetDirectoryV1DefaultFrame(frameBytes));
					handled = true;
				}
				// A frame cut short by the end of the buffer has fewer than 3 bytes and fails
				// decoding.
				if (!handled) {
					throw new PiccoloProtocolCommandException("Couldn't decode AfsGetDirectoryV1 frame");
				}
			}

			remainingBytes = bytes.Count > length+2
				? bytes.Skip(length+2)
				: PiccoloProtocolExtensions.EmptyByteArray;
			return (
				length, count,
				responseBytes, frames
			);
		}

		public override string ToString() {
			var builder = new StringBuilder(nameof(AfsGetDirectoryV1BaseResponse) + "(");
			builder.Append($"Length: {Length}");
			builder.Append($", Count: {Count}");
			builder.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
			// When frames are present, each one is written on its own line.
			if (Frames.Count > 0) {
				builder.AppendLine($", Frames [{Frames.Count}]:");
				for (var i = 0; i < Frames.Count; ++i) {
					builder.AppendLine(Frames[i].ToString());
				}
			}
			else {
				builder.Append(", Frames [0]");
			}

			builder.Append(")");
			return builder.ToString();
		}

		/// <summary>
		/// Produces the same text as ToString, but frames can be left out to keep the output to one
		/// line.
		/// </summary>
		public string ToString(bool includeFrames) {
			var builder = new StringBuilder(nameof(AfsGetDirectoryV1BaseResponse) + "(");
			builder.Append($"Length: {Length}");
			builder.Append($", Count: {Count}");
			builder.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
			if (includeFrames) {
				if (Frames.Count > 0) {
					builder.AppendLine($", Frames [{Frames.Count}]:");
					for (var i = 0; i < Frames.Count; ++i) {
						builder.AppendLine(Frames[i].ToString());
					}
				}
				else {
					builder.Append(", Frames [0]");
				}
			}

			builder.Append(")");
			return builder.ToString();
		}

		public IReadOnlyList<byte> GetBytes() {
			return _rawBytes;
		}
	}
}
