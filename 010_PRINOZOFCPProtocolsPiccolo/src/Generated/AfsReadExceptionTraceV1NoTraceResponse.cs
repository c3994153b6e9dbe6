namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime;
	using System.Text;
	using Common.Extensions.System;

	/// <summary>
	/// AfsReadExceptionTraceV1NoTraceResponse is the response when no trace file is present.
	/// It is considered a successful response, with only a success code and lengthRead.
	/// </summary>
	internal class AfsReadExceptionTraceV1NoTraceResponse : IAfsReadExceptionTraceV1NoTraceResponse
	{
		private readonly ArraySegment<byte> _rawBytes;

		public AfsReadExceptionTraceV1NoTraceResponse (ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			FromBytes(rawBytes, out remainingBytes);
			LengthRead = rawBytes.GetUInt24(0, true);

			// When more bytes follow, the stored bytes are trimmed to what this response consumed.
			// The length is the gap between the two segment offsets, so remainingBytes must be a
			// slice of the same array.
			_rawBytes = remainingBytes.Count > 0
				? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)  // keep only the bytes we consumed
				: rawBytes; // We "consumed" all the bytes
		}

		/// <summary>
		/// The length of the read request.
		/// </summary>
		public uint LengthRead { get; }

		/// <summary>
		/// The major version.
		/// </summary>
		public static byte VersionMajor { get; }

		/// <summary>
		/// The minor version.
		/// </summary>
		public static byte VersionMinor { get; }

		/// <summary>
		/// Creates a byte list for AfsReadExceptionTraceV1NoTraceResponse.
		/// </summary>
		/// <returns>AfsReadExceptionTraceV1NoTraceResponse bytes.</returns>
		public static IReadOnlyList<byte> ToBytes()
		{
			// Encodes 00 00 02 00 00. The lengthRead of 2 counts the two version bytes that follow
			// the 3-byte length.
			var bytes = new List<byte>();
			uint lengthRead = 2;
			bytes.AddRange(lengthRead.ToBigEndianBytes(3));  // lengthRead
			bytes.AddRange(0.ToBigEndianBytes(1));  // versionMajor
			bytes.AddRange(0.ToBigEndianBytes(1));  // versionMinor

			if (bytes.Count < 3)
			{
				bytes.AddRange(new byte[3 - bytes.Count]);
			}

			return bytes;
		}

		/// <summary>
		/// Decodes the AfsReadExceptionTraceV1NoTraceResponse bytes
		/// </summary>
		/// <param name="bytes"> Bytes to decode</param>
		/// <param name="remainingBytes">Remaining bytes that were not decoded.</param>
		public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			// The 3-byte length prefix must be present before anything is read.
			if (bytes.Count < 3)
			{
				throw new ArgumentOutOfRangeException(nameof(bytes), @"Data contains less than the minimum number of bytes for AfsReadExceptionTraceV1");
			}

			uint lengthRead = bytes.GetUInt24(0, true);
			if ((lengthRead < 0) || (bytes.Count < lengthRead + 3U))
			{
				throw new ArgumentOutOfRangeException(nameof(bytes), @"The aid returned insufficient data for AfsReadExceptionTraceV1");
			}

			// Both version bytes must equal VersionMajor and VersionMinor, which are never set and
			// so stay 0.
			if (bytes.Array[bytes.Offset + 3] != VersionMajor)
			{
				throw new PiccoloProtocolCommandException("Unexpected versionMajor value");
			}

			if (bytes.Array[bytes.Offset + 4] != VersionMinor)
			{
				throw new PiccoloProtocolCommandException("Unexpected versionMinor value");
			}

			// The consumed length is lengthRead plus the 3-byte prefix, and at least 3. For
			// lengthRead 2 that is 5 bytes, and anything beyond is returned as the next response.
			remainingBytes = bytes.Count > Math.Max(3, (int)lengthRead + 3) ? bytes.Skip(Math.Max(3, (int)lengthRead + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
		}

		public override string ToString()
		{
			var result = new StringBuilder("AfsReadExceptionTraceV1NoTraceResponse(");
			result.Append($"LengthRead: {LengthRead}");
			result.Append($", VersionMajor: {VersionMajor}");
			result.Append($", VersionMinor: {VersionMinor}");
			result.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString()}");
			result.Append(")");
			return result.ToString();
		}

		public IReadOnlyList<byte> GetBytes() => _rawBytes;
	}
}
