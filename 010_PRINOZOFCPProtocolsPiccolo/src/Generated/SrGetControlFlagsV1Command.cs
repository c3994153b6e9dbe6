#pragma warning disable 1591
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Retrieve smart reminders menu selection
	/// </summary>
	/// <remarks>
	/// - Version: 1
	/// - Max Firmware: NotSupported
	/// - Min Firmware: 7706
	/// </remarks>
	internal class SrGetControlFlagsV1Command : ISrGetControlFlagsV1Command, IIsSupportedCommand
	{
		/// <summary>
		/// Bit 3 of the capability set decides IsSupported for this command.
		/// </summary>
		public const int CapabilityBitIndex = 3;
		
		private readonly bool _isProgrammingLockRequired;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		private readonly  ICategorizedLogger  _logger;
		
		public bool IsSupported { get; }
		
		public SrGetControlFlagsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			
			_logger = logger;
			
			IsSupported = capabilities.Contains(CapabilityBitIndex);
			
		}
		
		public Task<ISrGetControlFlagsV1Response> GetControlFlagsAsync()
		{
			var command = CreateCommand();
			
			_logger?.Debug($"Executing SrGetControlFlagsV1()");
			
			return _commandProcessor.ExecuteCommandAsync(command, default);
		}
		
		/// <summary>
		/// This adapts the static decoder to the delegate shape the command object expects, so this
		/// instance's logger is used.
		/// </summary>
		private ISrGetControlFlagsV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
		{
			return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
		}

		public static ISrGetControlFlagsV1Response DecodeResponseFromAid(
			ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = null)
		{
		
			// The response constructor does the parsing. It throws ArgumentOutOfRangeException
			// when there is no length byte or fewer bytes than the length declares.
			var response = new SrGetControlFlagsV1Response(
				responseFromAid,
				out remainingBytes);
			
			logger?.Debug($"Decoded {response}");
			
			return response;
		}
		
		// Pick, or make up, names that relate to the context of the command in YOUR application. THIS iS A CONVENIENCE METHOD
		// ONLY. -- if the description of the command seems daunting or not applicable to your use, IGNORE THIS and build the 
		// command with the ToBytes satic method, and FromBytes static method for the response.
		public IPiccoloCommand<ISrGetControlFlagsV1Response> CreateCommand()
		{
			// This throws before any bytes are sent when bit 3 was not reported.
			if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
			
			_logger?.Debug($"Creating SrGetControlFlagsV1()");
			
			return new ExtendedPacketizationPiccoloCommand<ISrGetControlFlagsV1Response>(
				(PiccoloServiceType) ServiceId,
				ToBytes(),
				_isProgrammingLockRequired,
				ResponseDecoder
			);
		}

		public static byte ServiceId { get; } = 0x02;
		public static byte CmdId { get; } = 29;
		/// <summary>
		/// Subcommand 3 selects control flags. Subcommands 0..2 are no-op, capabilities and status.
		/// </summary>
		public static byte SubcmdId { get; } = 3;
		
		// cmdId:byte,subcmdId:byte
		public static IReadOnlyList<byte> ToBytes()
		{
			return new List<byte> { CmdId, SubcmdId };
		}

		public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Array![bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}
			
			if (bytes.Array![bytes.Offset + 1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}
			
			// Bytes beyond the two-byte header are passed on as remaining.
			remainingBytes = bytes.Count <= 2
				? PiccoloProtocolExtensions.EmptyByteArray
				: bytes.Skip(2);
		}
		
	}
}
