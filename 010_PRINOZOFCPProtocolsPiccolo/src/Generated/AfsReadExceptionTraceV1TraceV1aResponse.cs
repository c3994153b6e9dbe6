namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime;
	using System.Text;
	using Common.Extensions.System;
	using static System.FormattableString;

	/// <summary>
	/// AfsReadExceptionTraceV1TraceV1aResponse with filename at the front.
	/// </summary>
	internal class AfsReadExceptionTraceV1TraceV1aResponse : IAfsReadExceptionTraceV1TraceV1aResponse
	{
		private readonly ArraySegment<byte> _rawBytes;

		public AfsReadExceptionTraceV1TraceV1aResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			var (lengthRead, filename, stackDepth, stack, partition, fsmStates, nfmiError) = FromBytes(rawBytes, out remainingBytes);

			// Same trimming as the no-trace reply: only the consumed slice is kept, so GetBytes
			// and ToString show one response.
			_rawBytes = remainingBytes.Count > 0
				? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)  // keep only the bytes we consumed
				: rawBytes; // We "consumed" all the bytes
			LengthRead = lengthRead;
			Filename = filename;
			StackDepth = stackDepth;
			Stack = stack;
			Partition = partition;
			FsmStates = fsmStates;
			NfmiError = nfmiError;

			StackDepth.ThrowIfOutOfBounds(nameof(StackDepth), (ushort)0, ushort.MaxValue);
			// FromBytes always yields 128 stack entries and 128 FSM states, so decoded data passes
			// these length checks.
			if (Stack.Count != 128) throw new ArgumentOutOfRangeException(nameof(Stack), Invariant($"Invalid data length of '{Stack.Count}'. The buffer should have at least {128} byte(s) and at most {128} byte(s)."));
			Partition.ThrowIfOutOfBounds(nameof(Partition), (byte)0, byte.MaxValue);
			if (FsmStates.Count != 128) throw new ArgumentOutOfRangeException(nameof(FsmStates), Invariant($"Invalid data length of '{FsmStates.Count}'. The buffer should have at least {128} byte(s) and at most {128} byte(s)."));
		}

		/// <summary>
		/// The length of the read request.
		/// </summary>
		public uint LengthRead { get; }

		/// <summary>
		/// The exception-trace file version being returned.
		/// </summary>
		public static byte VersionMajor { get; } = 1;

		/// <summary>
		/// The sub-version of the exception-trace file.
		/// </summary>
		public static byte VersionMinor { get; } = 1;

		/// <summary>
		/// The file name being traced.
		/// </summary>
		public string Filename { get; }

		/// <summary>
		/// The call stack depth.
		/// </summary>
		public ushort StackDepth { get; }

		/// <summary>
		/// The 128 entries of the call stack.
		/// </summary>
		public IReadOnlyList<uint> Stack { get; }

		/// <summary>
		/// The partition containing the FSM.
		/// </summary>
		public byte Partition { get; }

		/// <summary>
		/// The 128 current states of the FSM.
		/// </summary>
		public IReadOnlyList<uint> FsmStates { get; }

		/// <summary>
		/// The NFMI error.
		/// </summary>
		public NfmiErrors NfmiError { get; }

		/// <summary>
		/// Creates a byte list for AfsReadExceptionTraceV1TraceV1aResponse.
		/// </summary>
		/// <returns>AfsReadExceptionTraceV1TraceV1aResponse bytes.</returns>
		public static IReadOnlyList<byte> ToBytes(string filename,
			ushort stackDepth,
			IReadOnlyList<uint> stack,
			byte partition,
			IReadOnlyList<uint> fsmStates,
			NfmiErrors nfmiError)
		{
			var bytes = new List<byte>();
			// 934 = 2 version bytes + 32 filename + 2 stackDepth + 512 stack + 1 partition + 384
			// FSM states + 1 nfmiError. With the 3-byte prefix the reply is 937 bytes.
			uint lengthRead = 934;
			bytes.AddRange(lengthRead.ToBigEndianBytes(3));  // lengthRead
			bytes.AddRange(1.ToBigEndianBytes(1));  // versionMajor
			bytes.AddRange(1.ToBigEndianBytes(1));  // versionMinor

			// NOTE: in Piccolo, firmware will add a null-term to the string, meaning
			// that the filename will be truncated to 31 characters (plus the null-term char appended by firmware)
			// if it is too long; regardless, firmware sets this array to null first so
			// the remainder of characters will be nulls (0-padded).
			var filenameBytes = new List<byte>();
			// A null or empty filename contributes no bytes before the field is sized to 32.
			if (!string.IsNullOrEmpty(filename))
			{
				filenameBytes.AddRange(Encoding.UTF8.GetBytes(filename));  // filename
			}
			bytes.AddRange(filenameBytes.TakeAndEnsureLength(32));  // filename

			bytes.AddRange(stackDepth.ToBigEndianBytes(2));  // stackDepth
			// Exactly 128 stack entries are required, written as 4 bytes each for 512 bytes.
			if (stack.Count != 128) throw new ArgumentOutOfRangeException(nameof(stack), Invariant($"Invalid data length of '{stack.Count}'. The buffer should have at least {128} byte(s) and at most {128} byte(s)."));
			var stackBytes = new List<byte>();
			foreach (var val in stack)
			{
				stackBytes.AddRange(val.ToBigEndianBytes(4));  // stack
			}
			bytes.AddRange(stackBytes);
			// Pad
			if (stack.Count < 128)
			{
				bytes.AddRange(new byte[128 - (stack.Count * 4)]);
			}
			bytes.AddRange(partition.ToBigEndianBytes(1));  // partition
			// Exactly 128 FSM states are required, written as 3 bytes each for 384 bytes.
			if (fsmStates.Count != 128) throw new ArgumentOutOfRangeException(nameof(fsmStates), Invariant($"Invalid data length of '{fsmStates.Count}'. The buffer should have at least {128} byte(s) and at most {128} byte(s)."));
			var fsmStatesBytes = new List<byte>();
			foreach (var val in fsmStates)
			{
				fsmStatesBytes.AddRange(val.ToBigEndianBytes(3));  // fsmStates
			}
			bytes.AddRange(fsmStatesBytes);
			// Pad
			if (fsmStates.Count < 128)
			{
				bytes.AddRange(new byte[128 - (fsmStates.Count * 3)]);
			}
			bytes.AddRange(((int)nfmiError).ToBigEndianBytes(1));  // nfmiError

			if (bytes.Count < 3)
			{
				bytes.AddRange(new byte[3 - bytes.Count]);
			}

			return bytes;
		}

		/// <summary>
		/// Decodes the AfsReadExceptionTraceV1TraceV1aResponse bytes
		/// </summary>
		/// <param name="bytes"> Bytes to decode</param>
		/// <param name="remainingBytes">Remaining bytes that were not decoded.</param>
		public static (uint lengthRead, string filename, ushort stackDepth, IReadOnlyList<uint> stack, byte partition, IReadOnlyList<uint> fsmStates, NfmiErrors nfmiError) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Count < 3)
			{
				throw new ArgumentOutOfRangeException(nameof(bytes), @"Data contains less than the minimum number of bytes for AfsReadExceptionTraceV1");
			}

			uint lengthRead = bytes.GetUInt24(0, true);
			if ((lengthRead < 0) || (bytes.Count < lengthRead + 3U))
			{
				throw new ArgumentOutOfRangeException(nameof(bytes), @"The aid returned insufficient data for AfsReadExceptionTraceV1");
			}

			// This reply carries version 1.1. Any other version bytes throw.
			if (bytes.Array[bytes.Offset + 3] != VersionMajor)
			{
				throw new PiccoloProtocolCommandException("Unexpected versionMajor value");
			}

			if (bytes.Array[bytes.Offset + 4] != VersionMinor)
			{
				throw new PiccoloProtocolCommandException("Unexpected versionMinor value");
			}

			// Fixed offsets: filename 5 to 36, stackDepth 37 to 38, stack 39 to 550, partition
			// 551, FSM states 552 to 935, nfmiError 936. The filename keeps its zero padding as
			// '\0' characters in the string.
			var filenameBytes = bytes.Skip(5).Take(32).ToArray();
			var filename = Encoding.UTF8.GetString(filenameBytes);

			// stackDepth, partition and nfmiError fall back to 0 when the reply ends before their
			// offset.
			var stackDepth = bytes.Count < 39 ? (ushort)0 : bytes.GetUInt16(37, true);

			var stackList = new List<uint>();
			for (var i = 0; i < 128 * 4; i += 4)
			{
				stackList.Add(bytes.GetUInt32(i + 39, true));
			}
			var stack = stackList.ToArray();

			var partition = bytes.Count < 552 ? (byte)0 : bytes.Array[bytes.Offset + 551];

			var fsmStatesList = new List<uint>();
			for (var i = 0; i < 128 * 3; i += 3)
			{
				fsmStatesList.Add(bytes.GetUInt24(i + 552, true));
			}
			var fsmStates = fsmStatesList.ToArray();

			var nfmiError = bytes.Count < 937 ? (NfmiErrors)0 : (NfmiErrors)bytes.Array[bytes.Offset + 936];

			// The consumed length is lengthRead plus 3. A lengthRead of 934 gives 937 bytes, and
			// anything beyond is returned as the next response.
			remainingBytes = bytes.Count > Math.Max(3, (int)lengthRead + 3) ? bytes.Skip(Math.Max(3, (int)lengthRead + 3)) : PiccoloProtocolExtensions.EmptyByteArray;

			return (lengthRead, filename, stackDepth, stack, partition, fsmStates, nfmiError);
		}

		public override string ToString()
		{
			var result = new StringBuilder("AfsReadExceptionTraceV1TraceV1aResponse(");
			result.Append($"LengthRead: {LengthRead}");
			result.Append($", VersionMajor: {VersionMajor}");
			result.Append($", VersionMinor: {VersionMinor}");
			result.Append($", Filename: " + Filename);
			result.Append($", StackDepth: {StackDepth}");
			result.Append($", Stack: [{Stack.Count}]");
			result.Append(" ");
			for (int i = 0; i < Stack.Count; i++)
			{
				// Stack entries and FSM states are both printed as 8 hex digits, though FSM states
				// come from 3-byte fields.
				result.Append($" 0x{Stack[i]:X8}");
			}
			result.Append($", Partition: {Partition}");
			result.Append($", FsmStates: [{FsmStates.Count}]");
			result.Append(" ");
			for (int i = 0; i < FsmStates.Count; i++)
			{
				result.Append($" 0x{FsmStates[i]:X8}");
			}
			result.Append($", NfmiError: {NfmiError}");
			result.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString()}");
			result.Append(")");
			return result.ToString();
		}

		public IReadOnlyList<byte> GetBytes() => _rawBytes;
	}
}
