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
	/// A no-op that can be used to verify the connection is alive and responsive. No response payload is available.
	/// </summary>
	/// <remarks>
	/// - Version: 1
	/// - Max Firmware: NotSupported
	/// - Min Firmware: 8698 ?
	/// </remarks>
	internal class SrNoOpV1Command : ISrNoOpV1Command, IIsSupportedCommand
	{
		/// <summary>
		/// Bit 0 of the capability set decides whether the no-op is offered.
		/// </summary>
		public const int CapabilityBitIndex = 0;
		
		private readonly bool _isProgrammingLockRequired;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		private readonly  ICategorizedLogger  _logger;
		
		public bool IsSupported { get; }
		
		public SrNoOpV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			
			_logger = logger;
			
			// If bit 0 is absent, NoOpAsync throws through CreateCommand and nothing is sent.
			IsSupported = capabilities.Contains(CapabilityBitIndex);
			
		}
		
		public Task NoOpAsync()
		{
			var command = CreateCommand();
			
			_logger?.Debug($"Executing SrNoOpV1()");
			
			return _commandProcessor.ExecuteCommandAsync(command, default);
		}
		
		// No request parameters; Response will have no payload
		// Pick, or make up, names that relate to the context of the command in YOUR application. THIS iS A CONVENIENCE METHOD
		// ONLY. -- if the description of the command seems daunting or not applicable to your use, IGNORE THIS and build the 
		// command with the ToBytes satic method, and FromBytes static method for the response.
		public IPiccoloCommand<INullResponse> CreateCommand()
		{
			if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
			
			_logger?.Debug($"Creating SrNoOpV1()");
			
			return new ExtendedPacketizationPiccoloCommandWithNullResponse(
				(PiccoloServiceType) ServiceId,
				ToBytes(),
				_isProgrammingLockRequired
			);
		}

		public static byte ServiceId { get; } = 0x02;
		public static byte CmdId { get; } = 29;
		/// <summary>
		/// Subcommand 0 is the no-op. The request is just the cmd and subcommand bytes.
		/// </summary>
		public static byte SubcmdId { get; } = 0;
		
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
			
			// A response longer than the two-byte echo leaves its extra bytes in remainingBytes.
			remainingBytes = bytes.Count <= 2
				? PiccoloProtocolExtensions.EmptyByteArray
				: bytes.Skip(2);
		}
		
	}
}
