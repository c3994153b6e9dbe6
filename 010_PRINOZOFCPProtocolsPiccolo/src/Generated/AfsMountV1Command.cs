/*
 * Builds the request that asks the device to mount a partition on service 0x02 and decodes the
 * return code it sends back. CreateCommand checks the capability flag, encodes the partition with
 * ToBytes, and wraps the bytes together with ResponseDecoder in a command. MountAsync hands that
 * command to the command processor, which later runs the decoder on the reply.
 * DecodeResponseFromAid checks the reply's length, reads the return code and returns any bytes
 * after this response through remainingBytes. FromBytes is the reverse of ToBytes and parses a
 * request buffer.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	using PRINOZO.Common.Extensions.System;
	using PRINOZO.Common.Logging;
	using PRINOZO.FCP.Protocols.Piccolo.Commands;
	using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	internal class AfsMountV1Command : IAfsMountV1Command, IIsSupportedCommand
	{
		public static byte ServiceId { get; } = 0x02;
		public static byte CmdId { get; } = 0x3A;

		/// <summary>
		/// IsSupported is true only when the capabilities set given to the constructor contains 33;
		/// otherwise CreateCommand throws.
		/// </summary>
		public const int CapabilityBitIndex = 33;

		public bool IsSupported { get; }

		/// <summary>
		/// Always false here, and passed into every command this class builds.
		/// </summary>
		private readonly bool _isProgrammingLockRequired = false;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		private readonly ICategorizedLogger _logger;

		public AfsMountV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			_logger = logger;
			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

		/// <summary>
		/// CreateCommand runs before logging, so an unsupported command throws before anything is
		/// logged or sent.
		/// </summary>
		public Task<AfsReturnCodes> MountAsync(AfsMountPartitionsV1 partition)
		{
			var command = CreateCommand(partition);

			_logger?
				.Debug($"Executing AfsMountV1(partition: AfsMountPartitionsV1.{partition})");

			return _commandProcessor.ExecuteCommandAsync(command);
		}

		/// <summary>
		/// Instance wrapper that passes this object's logger into the static decoder; the command
		/// keeps it as a delegate.
		/// </summary>
		private AfsReturnCodes ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
		{
			return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
		}

		public static AfsReturnCodes DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
		{
			if (responseFromAid.Count < 2)
			{
				throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to AfsMountV1");
			}
			const int minResponseLength = 2;
			if (responseFromAid.Count < minResponseLength)
			{
				throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for AfsMountV1");
			}


			// The low nibble of the first byte is a length L, which must be at least 1 and fit in
			// the segment. For example, a first byte of 0x21 gives L = 1, and a 2-byte reply
			// passes the check.
			var byteValueLen = (byte)(responseFromAid.Array[responseFromAid.Offset] & 0x0F);
			if ((byteValueLen < 1) || (responseFromAid.Count < (byteValueLen + 1)))
			{
				throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for AfsMountV1");
			}
			
			// The return code is the second byte, cast directly to the enum.
			var returnCode = (AfsReturnCodes)(responseFromAid.Count >= 2 ? responseFromAid.Array[responseFromAid.Offset + 1] : 0);

			logger?
				.Debug($"Decoded AfsMountV1Response(returnCode: AfsReturnCodes.{returnCode})");

			// Bytes after max(2, L + 1) belong to whatever follows; with L = 1 and a 5-byte reply,
			// the last 3 bytes are returned. With nothing left, the shared empty array is
			// returned.
			remainingBytes = responseFromAid.Count > Math.Max(2, byteValueLen + 1) ? responseFromAid.Skip(Math.Max(2, byteValueLen + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
			return returnCode;
		}

		public IPiccoloCommand<AfsReturnCodes> CreateCommand(AfsMountPartitionsV1 partition)
		{
			if (!IsSupported)
			{
				throw new PiccoloProtocolCommandException("Command not supported");
			}

			_logger?
				.Debug($"Creating AfsMountV1(partition: AfsMountPartitionsV1.{partition})");

			return new ExtendedPacketizationPiccoloCommand<AfsReturnCodes>(
				(PiccoloServiceType)ServiceId,
				ToBytes(partition),
				_isProgrammingLockRequired,
				ResponseDecoder);
		}

		/// <summary>
		/// Produces three bytes: CmdId 0x3A, then 0x01, then the partition's numeric value through
		/// ToBigEndianBytes(1). A partition with value 2 encodes as 3A 01 02.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(AfsMountPartitionsV1 partition)
		{
			var ret = new List<byte>
			{
				CmdId,
				(byte)(0x00 | 0x01),
			};
			ret.AddRange(((int)partition).ToBigEndianBytes(1));
			return ret;
		}

		public static AfsMountPartitionsV1 FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Array[bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}
			// The low nibble of byte 1 is the value length. For ToBytes output it is 1, so 3 bytes
			// are consumed.
			var byteValueLen = (byte)(bytes.Array[bytes.Offset + 1] & 0x0F);
			// The partition is taken from byte 2, or 0 when the segment has fewer than 3 bytes.
			var partition = (AfsMountPartitionsV1)(bytes.Count >= 3 ? bytes.Array[bytes.Offset + 2] : 0);
			remainingBytes = bytes.Count > (byteValueLen + 2) ? bytes.Skip(byteValueLen + 2) : PiccoloProtocolExtensions.EmptyByteArray;
			return partition;
		}
	}
}
