/*
 * Builds, sends and checks the request that reads the Streaming2Control state object: a Piccolo
 * command on service 2 with command 18, subcommand 9 and object id 24.
 * GetStreaming2ControlStateAsync gets the command from CreateCommand and hands it to the command
 * processor. CreateCommand refuses to build the command unless capability 20 was present at
 * construction. The processor passes the reply to ResponseDecoder, which delegates to
 * DecodeResponseFromAid and through it to the response class's parser. FromBytes is the inverse of
 * ToBytes and checks the header of an incoming request.
 */
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	internal class UiGetStreaming2ControlStateV1Command : IUiGetStreaming2ControlStateV1Command, IIsSupportedCommand
	{
		public static byte ServiceId { get; } = 2;

		public static byte CmdId { get; } = 18;

		public static byte SubcmdId { get; } = 9;

		public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.Streaming2Control;

		public const int CapabilityBitIndex = 20;

		private readonly bool _isProgrammingLockRequired;

		private readonly IPiccoloCommandProcessor _commandProcessor;

		private readonly ICategorizedLogger _logger;

		public bool IsSupported { get; }

		public UiGetStreaming2ControlStateV1Command(IPiccoloCommandProcessor commandProcessor, System.Collections.Generic.ISet<int> capabilities, ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			_logger = logger;
			// Support is decided once, here: the capability set must contain 20, the same bit as
			// CapabilityBitIndex. Changing the set afterwards does not change IsSupported for this
			// instance.
			IsSupported = capabilities.Contains(20);
		}

		public Task<IUiGetStreaming2ControlStateV1Response> GetStreaming2ControlStateAsync()
		{
			IPiccoloCommand<IUiGetStreaming2ControlStateV1Response> cmd = CreateCommand();
			_logger?.Debug("Executing UiGetStreaming2ControlStateV1()");
			return _commandProcessor.ExecuteCommandAsync(cmd);
		}

		/// <summary>
		/// Instance wrapper with the decoder delegate's shape, so that the built command decodes
		/// its reply with this instance's logger.
		/// </summary>
		private IUiGetStreaming2ControlStateV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
		{
			return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
		}

		/// <summary>
		/// Static, so a reply can be decoded without a command instance. remainingBytes receives
		/// whatever follows this response in the segment.
		/// </summary>
		public static IUiGetStreaming2ControlStateV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
		{
			UiGetStreaming2ControlStateV1Response uiGetStreaming2ControlStateV1Response = new UiGetStreaming2ControlStateV1Response(responseFromAid, out remainingBytes);
			logger?.Debug($"Decoded {uiGetStreaming2ControlStateV1Response}");
			return uiGetStreaming2ControlStateV1Response;
		}

		public IPiccoloCommand<IUiGetStreaming2ControlStateV1Response> CreateCommand()
		{
			if (!IsSupported)
			{
				// Thrown before anything is logged or built, so an unsupported command never
				// reaches the processor.
				throw new PiccoloProtocolCommandException("Command not supported");
			}
			_logger?.Debug("Creating UiGetStreaming2ControlStateV1()");
			return new ExtendedPacketizationPiccoloCommand<IUiGetStreaming2ControlStateV1Response>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
		}

		/// <summary>
		/// The request payload is four bytes: 18, 9, then the object id 24 as a two-byte big-endian
		/// value. FromBytes reads the same value back with a big-endian UInt16.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes()
		{
			List<byte> list = new List<byte>
			{
				18,
				9
			};
			list.AddRange(((int)24).ToBigEndianBytes(2));
			return list;
		}

		public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			// The header is read by absolute index into the backing array, so the segment must
			// hold at least four bytes. Any bytes after those four come back as remainingBytes;
			// otherwise remainingBytes is the shared empty array.
			if (bytes.Array[bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}
			if (bytes.Array[bytes.Offset + 1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}
			if (bytes.GetUInt16(2, isBigEndian: true) != 24)
			{
				throw new PiccoloProtocolCommandException("Unexpected objectId value");
			}
			remainingBytes = ((bytes.Count > 4) ? bytes.Skip(4) : PiccoloProtocolExtensions.EmptyByteArray);
		}
	}
}
