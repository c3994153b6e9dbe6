namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;
	using Common.Extensions.System;
	using Common.Logging;
	using FCP.Protocols.Piccolo.Commands;
	using FCP.Protocols.Piccolo.Commands.Implementations;

	/// <summary>
	/// This command returns specific data from the open exception-trace file that was
	/// written by Piccolo when it previously went exceptional.
	/// </summary>
	internal class AfsReadExceptionTraceV1Command : IAfsReadExceptionTraceV1Command, IIsSupportedCommand
	{
		/// <summary>
		/// the capability bit index
		/// </summary>
		public const int CapabilityBitIndex = 22;

		/// <summary>
		/// The service ID of the AfsReadExceptionTraceV1 command.
		/// </summary>
		public static byte ServiceId => 2;

		/// <summary>
		/// The command ID of the AfsReadExceptionTraceV1 command.
		/// </summary>
		public static byte CmdId => 39;

		/// <summary>
		/// The file ID specific to the AfsReadExceptionTraceV1 command.
		/// </summary>
		public static ushort FileId => 17748;  // 0x4554

		/// <summary>
		/// The file type used with the AfsReadExceptionTraceV1 command.
		/// </summary>
		public static FileTypeIds FileTypeId => FileTypeIds.Trace;

		/// <summary>
		/// The mode used with the AfsReadExceptionTraceV1 command.
		/// </summary>
		public static AfsOpenModesV1 Mode => AfsOpenModesV1.Read;

		/// <summary>
		/// Indicator of whether the command is supported by Piccolo
		/// </summary>
		public bool IsSupported { get; }
		
		/// <summary>
		/// Indicator of whether operating this command requires the programming lock.
		/// </summary>
		private readonly bool _isProgrammingLockRequired;

		private readonly IPiccoloCommandProcessor _commandProcessor;

		/// <summary>
		/// Safe logging
		/// </summary>
		private readonly ICategorizedLogger _logger;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="commandProcessor">The high-level command processor & codec</param>
		/// <param name="capabilities">
		///     The capabilities, most likely given to the caller via the
		///     IPiccoloAppIdlgSignInResult.Capabilities.
		/// </param>
		/// <param name="logger">
		/// Logger (or null)
		/// </param>
		public AfsReadExceptionTraceV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			_logger = logger;

			// Support is fixed at construction from capability bit 22. CreateCommand refuses to
			// build the request when that bit is absent.
			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

		/// <summary>
		/// This is not an async method, so an unsupported command or an out-of-range argument
		/// throws here at once instead of faulting the returned task. The request cannot be
		/// cancelled.
		/// </summary>
		public Task<IAfsReadExceptionTraceV1BaseResponse> ReadExceptionTraceAsync(uint offset, uint length)
		{
			var command = CreateCommand(offset, length);
			_logger?.Debug($"Executing AfsReadExceptionTraceV1(offset: {offset}, length: {length})");
			return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
		}

		/// <summary>
		/// Decodes the raw AID response bytes into a response-specific result object.
		/// </summary>
		/// <param name="responseFromAid">The raw bytes of the response from the AID.</param>
		/// <param name="remainingBytes">
		/// If the response is longer than the minimum length of one response,
		/// this callback will be used by the command processor after the initial decode to see
		/// if another response's bytes follow in the array.
		/// This callback provides that slice of the remaining bytes to this decoder.
		/// If the response is not longer than the minimum length, an empty segment should be
		/// returned by this callback.
		/// </param>
		private IAfsReadExceptionTraceV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
		{
			// Instance wrapper, so the command's decoder delegate logs through this command's
			// logger.
			return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
		}

		/// <summary>
		/// Decodes a raw AID response bytes into a response-specific result object.
		/// </summary>
		/// <param name="responseFromAid">The raw bytes of the response from the AID.</param>
		/// <param name="remainingBytes">
		/// If the response is longer than the minimum length of one response,
		/// this callback will be used by the command processor after the initial decode to see
		/// if another response's bytes follow in the array.
		/// This callback provides that slice of the remaining bytes to this decoder.
		/// If the response is not longer than the minimum length, an empty segment should be
		/// returned by this callback.
		/// </param>
		public static IAfsReadExceptionTraceV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
		{
			logger?.Info($"AfsReadExceptionTraceV1 response bytes: {responseFromAid.ToHexString()}");

			remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
			var response = new AfsReadExceptionTraceV1BaseResponse(responseFromAid, out remainingBytes);
			logger?.Debug($"Decoded {response}");
			return response;
		}

		/// <summary>
		/// Creates the command bytes from the list of arguments. It is preferred to use
		/// CommandProcessor.ExecuteCommandAsync(ProgrammingLockRequired, BackgroundFlashCommand, RequestBytes)
		/// rather than this method. Note that CommandProcessor will process the command bytes
		/// to add the correct checksum and escape sequences (for serial implementations).
		/// </summary>
		/// <returns>The command to use with IPiccoloCommandProcessor API</returns>
		public IPiccoloCommand<IAfsReadExceptionTraceV1BaseResponse> CreateCommand(uint offset, uint length)
		{
			// This check comes before the argument checks, so an unsupported device fails even for
			// a valid offset and length.
			if (!IsSupported)
			{
				throw new PiccoloProtocolCommandException("Command not supported");
			}

			// Both values are sent as 3 bytes, so each must fit in 24 bits: 0 to 16,777,215.
			offset.ThrowIfOutOfBounds(nameof(offset), 0x0U, 0xffffffU);
			length.ThrowIfOutOfBounds(nameof(length), 0x0U, 0xffffffU);

			_logger?.Debug($"Creating AfsReadExceptionTraceV1(offset: {offset}, length: {length})");

			return new ExtendedPacketizationPiccoloCommand<IAfsReadExceptionTraceV1BaseResponse>(
			(PiccoloServiceType)ServiceId, ToBytes(offset, length), _isProgrammingLockRequired, ResponseDecoder);
		}

		/// <summary>
		/// For the command, returns the read bytes requested.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(uint offset, uint length)
		{
			// The request is 11 bytes: cmdId, fileId (2), fileTypeId, mode, offset (3), length
			// (3), all big-endian. For example, offset 0 and length 256 give 27 45 54 10 01 00 00
			// 00 00 01 00.
			var bytes = new List<byte> { CmdId };
			bytes.AddRange(FileId.ToBigEndianBytes(2));
			// These literals, not FileTypeId and Mode, are what goes on the wire. FromBytes checks
			// the same literals, so change both together.
			bytes.AddRange(16.ToBigEndianBytes(1));  // fileTypeId
			bytes.AddRange(1.ToBigEndianBytes(1));  // mode
			bytes.AddRange(offset.ToBigEndianBytes(3));  // offset
			bytes.AddRange(length.ToBigEndianBytes(3));  // length
			return bytes;
		}

		/// <summary>
		/// Parses a request laid out by ToBytes and returns its offset and length. A wrong cmdId,
		/// fileId, fileTypeId or mode throws PiccoloProtocolCommandException. Indexes are relative
		/// to bytes.Offset.
		/// </summary>
		public static (uint startOffset, uint numberOfBytesRead) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Array[bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}
			if (bytes.GetUInt16(1, true) != FileId)
			{
				throw new PiccoloProtocolCommandException("Unexpected fileId value");
			}
			if (bytes.Array[bytes.Offset + 3] != 16)
			{
				throw new PiccoloProtocolCommandException("Unexpected fileTypeId value");
			}
			if (bytes.Array[bytes.Offset + 4] != 1)
			{
				throw new PiccoloProtocolCommandException("Unexpected mode value");
			}

			// Offset and length follow the 5-byte header, at positions 5 and 8.
			var newOffset = bytes.GetUInt24(5, true);
			var newLength = bytes.GetUInt24(8, true);

			// Bytes past the 11-byte request are handed back as the next message. Exactly 11 bytes
			// leave an empty segment.
			remainingBytes = bytes.Count > 11 ? bytes.Skip(11) : PiccoloProtocolExtensions.EmptyByteArray;

			return (newOffset, newLength);
		}
	}
}
