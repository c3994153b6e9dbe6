/*
 * Parses a battery usage log reply into a 6-byte header and a list of typed frames. The header
 * holds the number of records read, the record size (both big-endian 16-bit values), a major value
 * of 2, 3 or 4, and a minor value of 0 or 1. Exactly recordsRead records of recordSize bytes
 * follow. Each record becomes a frame class chosen by the major and minor values and by a 2-bit
 * type field in the top bits of byte 9 (majors 3 and 4) or byte 7 (major 2). The constructor keeps
 * the slice of input that this response consumed, for GetBytes, and hands any trailing bytes back
 * to the caller.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	using PRINOZO.Common.Extensions.System;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	public class AfsReadBatteryUsageLogV1BaseResponse : IAfsReadBatteryUsageLogV1BaseResponse
	{
		/// <summary>
		/// Slice of the constructor's input that covers only this response; GetBytes returns it.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;

		public AfsReadBatteryUsageLogV1BaseResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			var fromBytes = FromBytes(rawBytes, out remainingBytes);
			// When bytes follow the response, the stored slice ends where remainingBytes begins.
			// An input at offset 0 with 30 bytes, whose remainder starts at offset 26, keeps 26
			// bytes.
			if (remainingBytes.Count > 0)
			{
				_rawBytes = new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset);
			}
			else
			{
				_rawBytes = rawBytes;
			}
			RecordsRead = fromBytes.recordsRead;
			RecordSize = fromBytes.recordSize;
			Major = fromBytes.major;
			Minor = fromBytes.minor;
			ResponseBytes = fromBytes.responseBytes;
			RecordsRead.ThrowIfOutOfBounds(nameof(RecordsRead), ushort.MinValue, ushort.MaxValue);
			RecordSize.ThrowIfOutOfBounds(nameof(RecordSize), ushort.MinValue, ushort.MaxValue);
			Frames = fromBytes.frames;
		}

		public ushort RecordsRead { get; }
		public ushort RecordSize { get; }
		public byte Major { get; }
		public byte Minor { get; }
		public IReadOnlyList<byte> ResponseBytes { get; }
		public IReadOnlyList<IAfsReadBatteryUsageLogV1BaseFrame> Frames { get; }

		public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> responseBytes)
		{
			var ret = new List<byte>();
			ret.AddRange(responseBytes);
			return ret;
		}

		/// <summary>
		/// Checks run in this order: at least 6 bytes, allowed major, allowed minor, enough bytes
		/// for every record, then the minimum record size. Any failure throws
		/// PiccoloProtocolCommandException.
		/// </summary>
		public static (ushort recordsRead, ushort recordSize, byte major, byte minor, IReadOnlyList<byte> responseBytes, IReadOnlyList<IAfsReadBatteryUsageLogV1BaseFrame> frames) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Count < 6)
			{
				throw new PiccoloProtocolCommandException("Insufficient data for AfsReadBatteryUsageLogV1 response");
			}
			var recordsRead = bytes.GetUInt16(0, true);
			var recordSize = bytes.GetUInt16(2, true);
			var major = bytes.Array[bytes.Offset + 4];
			if ((major != 0x02) && (major != 0x03) && (major != 0x04))
			{
				throw new PiccoloProtocolCommandException("Unexpected major value");
			}
			var minor = bytes.Array[bytes.Offset + 5];
			if ((minor != 0x00) && (minor != 0x01))
			{
				throw new PiccoloProtocolCommandException("Unexpected minor value");
			}
			// The product is taken as a long and compared with the bytes after the header. For
			// example, 3 records of 10 bytes need a count of at least 36.
			if ((long)recordsRead * recordSize > bytes.Count - 6)
			{
				throw new PiccoloProtocolCommandException("Insufficient data for AfsReadBatteryUsageLogV1 records");
			}
			// A record must reach the byte that holds its type field: index 7 needs 8 bytes for
			// major 2, and index 9 needs 10 bytes otherwise. When zero records are read, any size
			// is accepted.
			if ((recordsRead > 0) && (recordSize < (major == 2 ? 8 : 10)))
			{
				throw new PiccoloProtocolCommandException("Unexpected recordSize value");
			}
			// responseBytes copies the header and all records, but no trailing bytes.
			var responseBytes = bytes.TakeRange(0, 6 + (recordsRead * recordSize)).ToArray();
			var frames = new List<IAfsReadBatteryUsageLogV1BaseFrame>();
			for (var i = 0; i < recordsRead; i++)
			{
				var done = false;
				// Record i is the slice at 6 + i * recordSize. With recordSize 10, record 2 covers
				// bytes 26 to 35.
				var frameBytes = bytes.Skip(6 + (i * recordSize)).Take(recordSize);
				// (b & 0xC0) >> 6 keeps the top two bits, giving 0 to 3; a byte of 0x85 yields 2.
				// The done flag makes sure only the first matching test adds a frame.
				if ((major == 3) && (minor == 0) && frameBytes.Count >= recordSize && ((frameBytes.Array[frameBytes.Offset + 9] & 0xC0) >> 6) == 2)
				{
					frames.Add(new AfsReadBatteryUsageLogV1ShutdownV3Frame(frameBytes));
					done = true;
				}
				if (!done && (major == 4) && (minor == 0) && frameBytes.Count >= recordSize && ((frameBytes.Array[frameBytes.Offset + 9] & 0xC0) >> 6) == 1)
				{
					frames.Add(new AfsReadBatteryUsageLogV1StartupV4Frame(frameBytes));
					done = true;
				}
				if (!done && (major == 3) && (minor == 0) && frameBytes.Count >= recordSize && ((frameBytes.Array[frameBytes.Offset + 9] & 0xC0) >> 6) == 1)
				{
					frames.Add(new AfsReadBatteryUsageLogV1StartupV3Frame(frameBytes));
					done = true;
				}
				if (!done && (major == 2) && (minor == 1) && frameBytes.Count >= recordSize && ((frameBytes.Array[frameBytes.Offset + 7] & 0xC0) >> 6) == 1)
				{
					frames.Add(new AfsReadBatteryUsageLogV1StartupV2aFrame(frameBytes));
					done = true;
				}
				if (!done && (major == 2) && (minor == 0) && frameBytes.Count >= recordSize && ((frameBytes.Array[frameBytes.Offset + 7] & 0xC0) >> 6) == 1)
				{
					frames.Add(new AfsReadBatteryUsageLogV1StartupFrame(frameBytes));
					done = true;
				}
				if (!done && (major == 4) && (minor == 1) && frameBytes.Count >= recordSize && ((frameBytes.Array[frameBytes.Offset + 9] & 0xC0) >> 6) == 2)
				{
					frames.Add(new AfsReadBatteryUsageLogV1ShutdownV4aFrame(frameBytes));
					done = true;
				}
				if (!done && (major == 4) && (minor == 0) && frameBytes.Count >= recordSize && ((frameBytes.Array[frameBytes.Offset + 9] & 0xC0) >> 6) == 2)
				{
					frames.Add(new AfsReadBatteryUsageLogV1ShutdownV4Frame(frameBytes));
					done = true;
				}
				if (!done && (major == 4) && (minor == 1) && frameBytes.Count >= recordSize && ((frameBytes.Array[frameBytes.Offset + 9] & 0xC0) >> 6) == 1)
				{
					frames.Add(new AfsReadBatteryUsageLogV1StartupV4aFrame(frameBytes));
					done = true;
				}
				if (!done && (major == 4) && (minor == 1) && frameBytes.Count >= recordSize && ((frameBytes.Array[frameBytes.Offset + 9] & 0xC0) >> 6) == 3)
				{
					// Type 3 maps to a class only for major 4 minor 1 here, and to the default
					// frame for major 2 minor 0.
					frames.Add(new AfsReadBatteryUsageLogV1TimestampFrame(frameBytes));
					done = true;
				}
				if (!done && (major == 2) && (minor == 0) && frameBytes.Count >= recordSize && ((frameBytes.Array[frameBytes.Offset + 7] & 0xC0) >> 6) == 2)
				{
					frames.Add(new AfsReadBatteryUsageLogV1ShutdownFrame(frameBytes));
					done = true;
				}
				if (!done && (major == 4) && (minor == 1) && frameBytes.Count >= recordSize && ((frameBytes.Array[frameBytes.Offset + 9] & 0xC0) >> 6) == 0)
				{
					frames.Add(new AfsReadBatteryUsageLogV1PeriodicV4aFrame(frameBytes));
					done = true;
				}
				if (!done && (major == 4) && (minor == 0) && frameBytes.Count >= recordSize && ((frameBytes.Array[frameBytes.Offset + 9] & 0xC0) >> 6) == 0)
				{
					frames.Add(new AfsReadBatteryUsageLogV1PeriodicV4Frame(frameBytes));
					done = true;
				}
				if (!done && (major == 3) && (minor == 0) && frameBytes.Count >= recordSize && ((frameBytes.Array[frameBytes.Offset + 9] & 0xC0) >> 6) == 0)
				{
					frames.Add(new AfsReadBatteryUsageLogV1PeriodicV3Frame(frameBytes));
					done = true;
				}
				if (!done && (major == 2) && (minor == 1) && frameBytes.Count >= recordSize && ((frameBytes.Array[frameBytes.Offset + 7] & 0xC0) >> 6) == 0)
				{
					frames.Add(new AfsReadBatteryUsageLogV1PeriodicV2aFrame(frameBytes));
					done = true;
				}
				if (!done && (major == 2) && (minor == 0) && frameBytes.Count >= recordSize && ((frameBytes.Array[frameBytes.Offset + 7] & 0xC0) >> 6) == 0)
				{
					frames.Add(new AfsReadBatteryUsageLogV1PeriodicFrame(frameBytes));
					done = true;
				}
				if (!done && (major == 2) && (minor == 1) && frameBytes.Count >= recordSize && ((frameBytes.Array[frameBytes.Offset + 7] & 0xC0) >> 6) == 2)
				{
					frames.Add(new AfsReadBatteryUsageLogV1ShutdownV2aFrame(frameBytes));
					done = true;
				}
				// With major 2 minor 0, the only type value not matched above is 3, which lands
				// here.
				if (!done && (major == 2) && (minor == 0) && frameBytes.Count >= recordSize)
				{
					frames.Add(new AfsReadBatteryUsageLogV1DefaultFrame(major, minor, frameBytes));
					done = true;
				}
				// This is reached for major 3 minor 1, and for type 3 under major 3 minor 0, major
				// 4 minor 0 or major 2 minor 1. Each of these throws, so one undecodable record
				// fails the whole response.
				if (!done)
				{
					throw new PiccoloProtocolCommandException($"Couldn't decode AfsReadBatteryUsageLogV1 frame : major == {major}, minor == {minor}");
				}
			}
			// Bytes after the header and records are handed back; when none are left, the shared
			// empty array is returned.
			remainingBytes = bytes.Count > (6 + (recordsRead * recordSize)) ? bytes.Skip(6 + (recordsRead * recordSize)) : PiccoloProtocolExtensions.EmptyByteArray;
			return (recordsRead, recordSize, major, minor, responseBytes, frames);
		}

		public override string ToString()
		{
			var sb = new StringBuilder("AfsReadBatteryUsageLogV1BaseResponse(");
			sb.Append($"RecordsRead: {RecordsRead}");
			sb.Append($", RecordSize: {RecordSize}");
			sb.Append($", Major: {Major}");
			sb.Append($", Minor: {Minor}");
			sb.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
			if (Frames.Count > 0)
			{
				// AppendLine puts each frame on its own line, so a response with frames prints
				// across several lines.
				sb.AppendLine($", Frames [{Frames.Count}]:");
				for (var i = 0; i < Frames.Count; i++)
				{
					sb.AppendLine(Frames[i].ToString());
				}
			}
			else
			{
				sb.Append($", Frames [0]");
			}
			sb.Append(")");
			return sb.ToString();
		}

		/// <summary>
		/// Same text as ToString(), except that frames appear only when includeFrames is true.
		/// </summary>
		public string ToString(bool includeFrames)
		{
			var sb = new StringBuilder("AfsReadBatteryUsageLogV1BaseResponse(");
			sb.Append($"RecordsRead: {RecordsRead}");
			sb.Append($", RecordSize: {RecordSize}");
			sb.Append($", Major: {Major}");
			sb.Append($", Minor: {Minor}");
			sb.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
			if (includeFrames)
			{
				if (Frames.Count > 0)
				{
					sb.AppendLine($", Frames [{Frames.Count}]:");
					for (var i = 0; i < Frames.Count; i++)
					{
						sb.AppendLine(Frames[i].ToString());
					}
				}
				else
				{
					sb.Append($", Frames [0]");
				}
			}
			sb.Append(")");
			return sb.ToString();
		}

		public IReadOnlyList<byte> GetBytes() => _rawBytes;
	}
}
