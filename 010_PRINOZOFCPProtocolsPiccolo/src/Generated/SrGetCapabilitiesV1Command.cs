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
	/// Retrieve capabilities bitmask.
	/// </summary>
	/// <remarks>
	/// - Version: 1
	/// - Max Firmware: NotSupported
	/// - Min Firmware: 4079
	/// </remarks>
	internal class SrGetCapabilitiesV1Command : ISrGetCapabilitiesV1Command, IIsSupportedCommand
	{
		/// <summary>
		/// This index is the bit checked in the capability set passed to the constructor.
		/// </summary>
		public const int CapabilityBitIndex = 1;
		
		private readonly bool _isProgrammingLockRequired;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		private readonly  ICategorizedLogger  _logger;
		
		public bool IsSupported { get; }
		
		public SrGetCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			
			_logger = logger;
			
			// Support is fixed at construction. CreateCommand throws when the bit was absent, so a
			// later change to the set has no effect.
			IsSupported = capabilities.Contains(CapabilityBitIndex);
			
		}
		
		public Task<ISet<int>> GetCapabilitiesAsync()
		{
			var command = CreateCommand();
			
			_logger?.Debug($"Executing SrGetCapabilitiesV1()");
			
			return _commandProcessor.ExecuteCommandAsync(command, default);
		}
		
		// Pick, or make up, names that relate to the context of the command in YOUR application. THIS iS A CONVENIENCE METHOD
		// ONLY. -- if the description of the command seems daunting or not applicable to your use, IGNORE THIS and build the 
		// command with the ToBytes satic method, and FromBytes static method for the response.
		public IPiccoloCommand<ISet<int>> CreateCommand()
		{
			if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
			
			_logger?.Debug($"Creating SrGetCapabilitiesV1()");
			
			return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
				(PiccoloServiceType) ServiceId,
				ToBytes(),
				_isProgrammingLockRequired
			);
		}

		public static byte ServiceId { get; } = 0x02;
		public static byte CmdId { get; } = 29;
		public static byte SubcmdId { get; } = 1;
		
		// cmdId:byte,subcmdId:byte
		public static IReadOnlyList<byte> ToBytes()
		{
			// Every Sr command shares cmd 29 on service 0x02 and differs only by the subcommand
			// byte.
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
			// The echo is exactly two bytes, and anything after it is returned as remaining.
			remainingBytes = bytes.Count <= 2
				? PiccoloProtocolExtensions.EmptyByteArray
				: bytes.Skip(2);
		}
		
	}
}
