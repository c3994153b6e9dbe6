/*
 * Reads and writes a simple binary wire format over a Stream, most likely a socket, with a
 * synchronous and an async version of each reader. Every read goes through a ReadAndVerifyBytes
 * overload. It loops until the exact byte count has arrived and throws DotNetProxyException,
 * tagged with the caller's command id, if the stream ends early. Numbers use BitConverter, so they
 * are in the machine's byte order. Strings carry a byte-count prefix and are UTF-16. Spectrum,
 * patient data and side values are built from these primitives, so writers and readers must keep
 * the same field order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.NetProxyInterface.Commands;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.Common.NetProxyInterface
{
	/// <summary>
	///		Since we are dealing with sockets, we need extensions functions for safely reading/writing data
	/// </summary>
	internal static class StreamExtensions
	{
		/// <summary>
		/// A default UnicodeEncoding is little-endian UTF-16, so each char takes two bytes and
		/// string length prefixes count bytes, not characters.
		/// </summary>
		private static readonly UnicodeEncoding StreamEncoding = new UnicodeEncoding();

		/// <summary>
		/// Caps the first allocation so that a huge length claimed by the peer does not reserve the
		/// whole buffer before any data arrives.
		/// </summary>
		private const int InitialReadBufferSize = 81920;


		/// <summary>
		/// Returns an array of exactly expectedLength bytes, or throws. A zero length returns an
		/// empty array without touching the stream. The buffer grows by doubling as it fills: for
		/// 200000 bytes it starts at 81920, grows to 163840, then to min(200000, 327680) = 200000.
		/// </summary>
		public static byte[] ReadAndVerifyBytes(this Stream stream, Enum requestId, int expectedLength)
		{
			if (expectedLength < 0)
			{
				throw new DotNetProxyException((ProxyCommandId)requestId, $"Invalid data length received from the server for {requestId}: {expectedLength}");
			}
			byte[] responseData = new byte[Math.Min(expectedLength, InitialReadBufferSize)];
			int dataRead = 0;
			while (dataRead < expectedLength)
			{
				if (dataRead == responseData.Length)
				{
					// The long cast keeps the doubling from overflowing int before Math.Min clamps
					// it back to expectedLength.
					Array.Resize(ref responseData, (int)Math.Min(expectedLength, (long)responseData.Length * 2));
				}
				int read = stream.Read(responseData, dataRead, responseData.Length - dataRead);
				// Stream.Read returns 0 only at end of stream, for example a closed socket.
				// Breaking here turns that into the short-read exception below instead of an
				// endless loop.
				if (read <= 0)
				{
					break;
				}
				dataRead += read;
			}
			if (dataRead < expectedLength)
			{
				throw new DotNetProxyException((ProxyCommandId)requestId, $"Did not read enough data from the server for {requestId}. Read {dataRead}, Expected {expectedLength}");
			}

			return responseData;
		}


		/// <summary>
		/// Fills the caller's buffer from offset without allocating. A count of zero or less reads
		/// nothing and returns without throwing.
		/// </summary>
		public static void ReadAndVerifyBytes(this Stream stream, Enum requestId, byte[] buffer, int offset, int count)
		{
			int dataRead = 0;
			while (dataRead < count)
			{
				int read = stream.Read(buffer, offset + dataRead, count - dataRead);
				if (read <= 0)
				{
					break;
				}
				dataRead += read;
			}
			if (dataRead < count)
			{
				throw new DotNetProxyException((ProxyCommandId)requestId, $"Did not read enough data from the server for {requestId}. Read {dataRead}, Expected {count}");
			}
		}


		/// <summary>
		/// Async twin of the allocating reader above, with the same growth and end-of-stream rules.
		/// </summary>
		public static async Task<byte[]> ReadAndVerifyBytesAsync(this Stream stream, Enum requestId, int expectedLength)
		{
			if (expectedLength < 0)
			{
				throw new DotNetProxyException((ProxyCommandId)requestId, $"Invalid data length received from the server for {requestId}: {expectedLength}");
			}
			byte[] responseData = new byte[Math.Min(expectedLength, InitialReadBufferSize)];
			int dataRead = 0;
			while (dataRead < expectedLength)
			{
				if (dataRead == responseData.Length)
				{
					Array.Resize(ref responseData, (int)Math.Min(expectedLength, (long)responseData.Length * 2));
				}
				int read = await stream.ReadAsync(responseData, dataRead, responseData.Length - dataRead).ConfigureAwait(false);
				if (read <= 0)
				{
					break;
				}
				dataRead += read;
			}
			if (dataRead < expectedLength)
			{
				throw new DotNetProxyException((ProxyCommandId)requestId, $"Did not read enough data from the server for {requestId}. Read {dataRead}, Expected {expectedLength}");
			}

			return responseData;
		}

		
		/// <summary>
		/// Async twin of the buffer-filling reader above.
		/// </summary>
		public static async Task ReadAndVerifyBytesAsync(this Stream stream, Enum requestId, byte[] buffer, int offset, int count)
		{
			int dataRead = 0;
			while (dataRead < count)
			{
				int read = await stream.ReadAsync(buffer, offset + dataRead, count - dataRead).ConfigureAwait(false);
				if (read <= 0)
				{
					break;
				}
				dataRead += read;
			}
			if (dataRead < count)
			{
				throw new DotNetProxyException((ProxyCommandId)requestId, $"Did not read enough data from the server for {requestId}. Read {dataRead}, Expected {count}");
			}
		}


		/// <summary>
		/// Expects the layout ConvertStringToStreamBytes produces: an int32 byte count, then that
		/// many UTF-16 bytes. A negative count makes ReadAndVerifyBytes throw.
		/// </summary>
		public static string ReadString(this Stream stream, Enum commandId)
		{
			int length = stream.ReadInt32(commandId);
			byte[] responseData = stream.ReadAndVerifyBytes(commandId, length);
			return StreamEncoding.GetString(responseData);
		}


		public static async Task<string> ReadStringAsync(this Stream stream, Enum commandId)
		{
			int length = await stream.ReadInt32Async(commandId).ConfigureAwait(false);
			byte[] responseData = await stream.ReadAndVerifyBytesAsync(commandId, length).ConfigureAwait(false);
			return StreamEncoding.GetString(responseData);
		}


		/// <summary>
		/// Builds the int32 byte count followed by the UTF-16 bytes. For example, "Hi" becomes 04
		/// 00 00 00 48 00 69 00 on a little-endian machine. A null and an empty string both encode
		/// as length 0, so the reader gets an empty string back, never null.
		/// </summary>
		public static byte[] ConvertStringToStreamBytes(this string s)
		{
			List<byte> byteStream = new List<byte>();
			byte[] bufferStringBytes = s != null ? StreamEncoding.GetBytes(s) : Array.Empty<byte>();
			int bufferLength = bufferStringBytes.Length;

			byteStream.AddRange(BitConverter.GetBytes(bufferLength));
			byteStream.AddRange(bufferStringBytes);

			return byteStream.ToArray();
		}


		public static bool ReadBool(this Stream stream, Enum commandId)
		{
			byte[] responseData = stream.ReadAndVerifyBytes(commandId, 1);
			// Any nonzero byte counts as true, not just 1.
			return responseData != null && responseData.Length > 0 && responseData[0] != 0;
		}


		public static async Task<bool> ReadBoolAsync(this Stream stream, Enum commandId)
		{
			byte[] responseData = await stream.ReadAndVerifyBytesAsync(commandId, 1).ConfigureAwait(false);
			return responseData != null && responseData.Length > 0 && responseData[0] != 0;
		}


		public static ushort ReadUint16(this Stream stream, Enum commandId)
		{
			// ReadAndVerifyBytes has already made sure all 2 bytes are present, so the conversion
			// at offset 0 cannot run short.
			return BitConverter.ToUInt16(stream.ReadAndVerifyBytes(commandId, 2), 0);
		}


		public static async Task<ushort> ReadUint16Async(this Stream stream, Enum commandId)
		{
			return BitConverter.ToUInt16(await stream.ReadAndVerifyBytesAsync(commandId, 2).ConfigureAwait(false), 0);
		}


		public static int ReadInt32(this Stream stream, Enum commandId)
		{
			return BitConverter.ToInt32(stream.ReadAndVerifyBytes(commandId, 4), 0);
		}


		public static async Task<int> ReadInt32Async(this Stream stream, Enum commandId)
		{
			return BitConverter.ToInt32(await stream.ReadAndVerifyBytesAsync(commandId, 4).ConfigureAwait(false), 0);
		}


		public static uint ReadUint32(this Stream stream, Enum commandId)
		{
			return BitConverter.ToUInt32(stream.ReadAndVerifyBytes(commandId, 4), 0);
		}


		public static async Task<uint> ReadUint32Async(this Stream stream, Enum commandId)
		{
			return BitConverter.ToUInt32(await stream.ReadAndVerifyBytesAsync(commandId, 4).ConfigureAwait(false), 0);
		}


		public static byte ReadSingleByte(this Stream stream, Enum commandId)
		{
			// ReadAndVerifyBytes guarantees a one-byte array here, so index 0 is always valid.
			return stream.ReadAndVerifyBytes(commandId, 1)[0];
		}


		public static async Task<byte> ReadSingleByteAsync(this Stream stream, Enum commandId)
		{
			return (await stream.ReadAndVerifyBytesAsync(commandId, 1).ConfigureAwait(false))[0];
		}


		public static void WriteBool(this Stream stream, bool b)
		{
			// BitConverter.GetBytes(bool) yields a single byte, 1 or 0, which ReadBool decodes.
			stream.Write(BitConverter.GetBytes(b), 0, 1);
		}


		public static async Task WriteBoolAsync(this Stream stream, bool b)
		{
			await stream.WriteAsync(BitConverter.GetBytes(b), 0, 1).ConfigureAwait(false);
		}


		public static void WriteString(this Stream stream, string s)
		{
			// Prefix and payload go out in one Write call because ConvertStringToStreamBytes joins
			// them into a single array.
			byte[] serverNameBytes = StreamExtensions.ConvertStringToStreamBytes(s);
			stream.Write(serverNameBytes, 0, serverNameBytes.Length);
		}


		public static async Task WriteStringAsync(this Stream stream, string s)
		{
			byte[] serverNameBytes = StreamExtensions.ConvertStringToStreamBytes(s);
			await stream.WriteAsync(serverNameBytes, 0, serverNameBytes.Length).ConfigureAwait(false);
		}


		public static void WriteUint16(this Stream stream, ushort u)
		{
			byte[] bytes = BitConverter.GetBytes(u);
			stream.Write(bytes, 0, bytes.Length);
		}


		public static async Task WriteUint16Async(this Stream stream, ushort u)
		{
			byte[] bytes = BitConverter.GetBytes(u);
			await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
		}


		public static void WriteUint32(this Stream stream, uint u)
		{
			byte[] bytes = BitConverter.GetBytes(u);
			stream.Write(bytes, 0, bytes.Length);
		}


		public static async Task WriteUint32Async(this Stream stream, uint u)
		{
			byte[] bytes = BitConverter.GetBytes(u);
			await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
		}


		/// <summary>
		/// Layout: int32 Count, then one int32 per frequency. ReadSpectrumDefinition reads it back
		/// in the same order.
		/// </summary>
		public static byte[] ToBytes(this SpectrumDefinition spectrumDefinition)
		{
			List<byte> bytes = new List<byte>();
			bytes.AddRange(BitConverter.GetBytes(spectrumDefinition.Count));
			foreach (int frequency in spectrumDefinition.Frequencies)
			{
				bytes.AddRange(BitConverter.GetBytes(frequency));
			}

			return bytes.ToArray();
		}


		/// <summary>
		/// Layout: an int32 byte length of the rest, then the definition, an int32 level count and
		/// 8 bytes per double level. For 2 frequencies and 2 levels the body is 12 + 4 + 16 = 32
		/// bytes, so the prefix is 32. A null spectrum encodes as a lone int32 zero.
		/// </summary>
		public static byte[] ToBytes(this Spectrum spectrum)
		{
			List<byte> bytes = new List<byte>();
			if (spectrum != null)
			{
				bytes.AddRange(spectrum.Definition.ToBytes());

				bytes.AddRange(BitConverter.GetBytes(spectrum.Levels.Count));
				foreach (double level in spectrum.Levels)
				{
					bytes.AddRange(BitConverter.GetBytes(level));
				}
			}

			// The prefix has to be inserted last, because it is the size of the body built above.
			// It is 0 only when spectrum was null, which ReadSpectrum treats as the null marker.
			bytes.InsertRange(0, BitConverter.GetBytes(bytes.Count));

			return bytes.ToArray();
		}


		public static SpectrumDefinition ReadSpectrumDefinition(this Stream stream, Enum commandId)
		{
			// A zero or negative count skips the loop and yields a definition with no frequencies.
			int freqCount = stream.ReadInt32(commandId);
			List<int> freqs = new List<int>();
			for (int i = 0; i < freqCount; i++)
			{
				freqs.Add(stream.ReadInt32(commandId));
			}

			return new SpectrumDefinition(freqs);
		}


		public static async Task<SpectrumDefinition> ReadSpectrumDefinitionAsync(this Stream stream, Enum commandId)
		{
			int freqCount = await stream.ReadInt32Async(commandId).ConfigureAwait(false);
			List<int> freqs = new List<int>();
			for (int i = 0; i < freqCount; i++)
			{
				int freq = await stream.ReadInt32Async(commandId).ConfigureAwait(false);
				freqs.Add(freq);
			}

			return new SpectrumDefinition(freqs);
		}


		/// <summary>
		/// Read a serialized Spectrum from a stream.  Can return NULL.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="commandId"></param>
		/// <returns></returns>
		public static Spectrum ReadSpectrum(this Stream stream, Enum commandId)
		{
			// The leading int32 is only tested against zero. The byte length that ToBytes writes
			// there is not used to limit the reads that follow.
			int isNull = stream.ReadInt32(commandId);
			if (isNull == 0)
			{
				return null;
			}


			SpectrumDefinition definition = stream.ReadSpectrumDefinition(commandId);
			int freqCount = stream.ReadInt32(commandId);
			List<double> values = new List<double>();
			for (int i = 0; i < freqCount; i++)
			{
				// Each level is an 8-byte double, matching BitConverter.GetBytes(double) in
				// ToBytes.
				values.Add(BitConverter.ToDouble(stream.ReadAndVerifyBytes(commandId, 8), 0));
			}

			return new Spectrum(values, definition);
		}


		/// <summary>
		/// Read a serialized Spectrum from a stream.  Can return NULL.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="commandId"></param>
		/// <returns></returns>
		public static async Task<Spectrum> ReadSpectrumAsync(this Stream stream, Enum commandId)
		{
			// Same null-marker rule as ReadSpectrum: zero means null, and any other value means a
			// spectrum follows.
			int isNull = await stream.ReadInt32Async(commandId).ConfigureAwait(false);
			if (isNull == 0)
			{
				return null;
			}

			SpectrumDefinition definition = await stream.ReadSpectrumDefinitionAsync(commandId).ConfigureAwait(false);
			int freqCount = await stream.ReadInt32Async(commandId).ConfigureAwait(false);
			List<double> values = new List<double>();
			for (int i = 0; i < freqCount; i++)
			{
				byte[] readBytes = await stream.ReadAndVerifyBytesAsync(commandId, 8).ConfigureAwait(false);
				values.Add(BitConverter.ToDouble(readBytes, 0));
			}

			return new Spectrum(values, definition);
		}


		/// <summary>
		/// Produces 9 bytes: the DateTime.ToBinary int64, which keeps both ticks and Kind, then
		/// Gender cast to one byte.
		/// </summary>
		public static byte[] ToBytes(this IPatientData patientData)
		{
			List<byte> toReturn = new List<byte>();

			toReturn.AddRange(BitConverter.GetBytes(patientData.Birthdate.ToBinary()));
			toReturn.Add((byte)patientData.Gender);

			return toReturn.ToArray();
		}


		public static IPatientData ReadPatientData(this Stream stream, Enum commandId)
		{
			// C# evaluates arguments left to right, so the 8 date bytes are consumed before the
			// gender byte, matching the order ToBytes writes them in.
			return new PatientData(DateTime.FromBinary(BitConverter.ToInt64(stream.ReadAndVerifyBytes(commandId, 8), 0)),
				(Gender)stream.ReadSingleByte(commandId));
		}


		public static async Task<IPatientData> ReadPatientDataAsync(this Stream stream, Enum commandId)
		{
			// Reads the date before the gender, the same order as the synchronous reader.
			long dateExpectedTicks = BitConverter.ToInt64(await stream.ReadAndVerifyBytesAsync(commandId, 8).ConfigureAwait(false), 0);
			byte gender = await stream.ReadSingleByteAsync(commandId).ConfigureAwait(false);
			return new PatientData(DateTime.FromBinary(dateExpectedTicks), (Gender)gender);
		}


		public static byte ToByte(this Side side)
		{
			// Left and Right map to 1 and 2, the values SideFromByte decodes. Any other Side,
			// including None, throws instead of being sent.
			switch (side)
			{
				case Side.Left:
					return 1;

				case Side.Right:
					return 2;
			}
			throw new ArgumentOutOfRangeException(nameof(side), "Only Left or Right supported");
		}


		/// <summary>
		/// Any byte other than 1 or 2 maps to None instead of throwing, so an unknown value from
		/// the peer is not reported as an error.
		/// </summary>
		public static Side SideFromByte(this byte sideByte)
		{
			switch (sideByte)
			{
				case 1:
					return Side.Left;

				case 2:
					return Side.Right;

				default:
					return Side.None;
			}
		}
	}
}
