/*
 * Builds, sends and checks the request that reads the StreamingControl state object. It uses
 * service 2, command 18 and subcommand 9, as UiGetStreaming2ControlStateV1Command does, but object
 * id 6. GetStreamingControlStateAsync builds the command through CreateCommand and passes it to
 * the command processor. The reply is decoded through ResponseDecoder and DecodeResponseFromAid
 * into the V1a response class. The command is offered only below a fixed protocol version, and
 * that check runs once at construction.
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
	internal class UiGetStreamingControlStateV1aCommand : IUiGetStreamingControlStateV1aCommand, IIsSupportedCommand
	{
		public static byte ServiceId { get; } = 2;

		public static byte CmdId { get; } = 18;

		public static byte SubcmdId { get; } = 9;

		public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.StreamingControl;

		public const int CapabilityBitIndex = 14;

		private readonly bool _isProgrammingLockRequired;

		private readonly IPiccoloCommandProcessor _commandProcessor;

		private readonly ICategorizedLogger _logger;

		private readonly Version _protocolVersion;

		public bool IsSupported { get; }

		public UiGetStreamingControlStateV1aCommand(Version protocolVersion, IPiccoloCommandProcessor commandProcessor, System.Collections.Generic.ISet<int> capabilities, ICategorizedLogger logger)
		{
			this._commandProcessor = commandProcessor;
			this._logger = logger;
			this._protocolVersion = protocolVersion;
			bool flag = _protocolVersion.CompareProtocolVersions(new Version(0, 19, 0, 0)) >= 0;
			IsSupported = !flag && capabilities.Contains(14);
		}

		public Task<IUiGetStreamingControlStateV1aResponse> GetStreamingControlStateAsync()
		{
			IPiccoloCommand<IUiGetStreamingControlStateV1aResponse> cmd = CreateCommand();
			_logger?.Debug("Executing UiGetStreamingControlStateV1a()");
			return _commandProcessor.ExecuteCommandAsync(cmd);
		}

		/// <summary>
		/// Routes the processor's reply through the static decoder with this instance's logger.
		/// </summary>
		private IUiGetStreamingControlStateV1aResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
		{
			return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
		}

		public static IUiGetStreamingControlStateV1aResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
		{
			UiGetStreamingControlStateV1aResponse uiGetStreamingControlStateV1aResponse = new UiGetStreamingControlStateV1aResponse(responseFromAid, out remainingBytes);
			logger?.Debug($"Decoded {uiGetStreamingControlStateV1aResponse}");
			return uiGetStreamingControlStateV1aResponse;
		}

		public IPiccoloCommand<IUiGetStreamingControlStateV1aResponse> CreateCommand()
		{
			if (!IsSupported)
			{
				// Thrown before anything is logged or created, so the processor never sees an
				// unsupported request.
				throw new PiccoloProtocolCommandException("Command not supported");
			}
			_logger?.Debug("Creating UiGetStreamingControlStateV1a()");
			return new ExtendedPacketizationPiccoloCommand<IUiGetStreamingControlStateV1aResponse>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
		}

		/// <summary>
		/// The payload is 18, 9 and object id 6 as two big-endian bytes, four bytes in all.
		/// FromBytes below checks the same three values in that order.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes()
		{
			List<byte> list = new List<byte>
			{
				18,
				9
			};
			list.AddRange(((int)6).ToBigEndianBytes(2));
			return list;
		}

		/// <summary>
		/// The header is read by absolute array index, so at least four bytes must be present. A
		/// mismatch in the command, subcommand or object id throws PiccoloProtocolCommandException
		/// naming that field.
		/// </summary>
		public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Array[bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}
			if (bytes.Array[bytes.Offset + 1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}
			if (bytes.GetUInt16(2, isBigEndian: true) != 6)
			{
				throw new PiccoloProtocolCommandException("Unexpected objectId value");
			}
			// Bytes past the four-byte header are handed back; otherwise the shared empty array is
			// returned.
			remainingBytes = ((bytes.Count > 4) ? bytes.Skip(4) : PiccoloProtocolExtensions.EmptyByteArray);
		}
	}
}
