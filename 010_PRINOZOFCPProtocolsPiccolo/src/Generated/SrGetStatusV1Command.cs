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
	/// Retrieve smart reminders ready status.
	/// </summary>
	/// <remarks>
	/// - Invoke the "get capabilities" System command first, to determine if this capability exists.
	/// </remarks>
	internal class SrGetStatusV1Command : ISrGetStatusV1Command, IIsSupportedCommand
	{
		/// <summary>
		/// Bit 2 of the capability set decides IsSupported for the status query.
		/// </summary>
		public const int CapabilityBitIndex = 2;
		
		private readonly bool _isProgrammingLockRequired;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		private readonly  ICategorizedLogger  _logger;
		
		public bool IsSupported { get; }
		
		public SrGetStatusV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			
			_logger = logger;
			
			IsSupported = capabilities.Contains(CapabilityBitIndex);
			
		}
		
		public Task<bool> GetStatusAsync()
		{
			var command = CreateCommand();
			
			_logger?.Debug($"Executing SrGetStatusV1()");
			
			return _commandProcessor.ExecuteCommandAsync(command, default);
		}
		
		private bool ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
		{
			return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
		}

		public static bool DecodeResponseFromAid(
			ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = null)
		{
			// The response must hold at least the length byte and the ready byte.
			if (responseFromAid.Count < 2)
			{
				throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to SrGetStatusV1");
			}
			
			if (responseFromAid.Count < 2)
			{
				throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for SrGetStatusV1");
			}
			var length = responseFromAid.Array![responseFromAid.Offset];
			
			// Length 0 is rejected, so the ready byte always lies inside the declared body.
			if (length < 1 || (responseFromAid.Count < (length + 1)))
			{
				throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for SrGetStatusV1");
			}
			
			// Only bit 0 of the first body byte is read as ready. The other bits are ignored.
			var ready = (responseFromAid.Count >= 2) && ((responseFromAid.Array![responseFromAid.Offset + 1] & 0b0000_0001) != 0);
			
			logger?.Debug($"Decoded SrGetStatusV1Response(ready: {ready})");
			
			// At least two bytes are consumed even if the declared length is 1. With length 3, the
			// remaining bytes start at offset 4.
			remainingBytes = responseFromAid.Count <= Math.Max(2, length + 1)
				? PiccoloProtocolExtensions.EmptyByteArray
				: responseFromAid.Skip(Math.Max(2, length + 1));
			
			return ready;
		}
		
		// Pick, or make up, names that relate to the context of the command in YOUR application. THIS iS A CONVENIENCE METHOD
		// ONLY. -- if the description of the command seems daunting or not applicable to your use, IGNORE THIS and build the 
		// command with the ToBytes satic method, and FromBytes static method for the response.
		public IPiccoloCommand<bool> CreateCommand()
		{
			if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
			
			_logger?.Debug($"Creating SrGetStatusV1()");
			
			return new ExtendedPacketizationPiccoloCommand<bool>(
				(PiccoloServiceType) ServiceId,
				ToBytes(),
				_isProgrammingLockRequired,
				ResponseDecoder
			);
		}

		public static byte ServiceId { get; } = 0x02;
		public static byte CmdId { get; } = 29;
		/// <summary>
		/// Subcommand 2 selects status on the shared cmd 29.
		/// </summary>
		public static byte SubcmdId { get; } = 2;
		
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
			
			remainingBytes = bytes.Count <= 2
				? PiccoloProtocolExtensions.EmptyByteArray
				: bytes.Skip(2);
		}
		
	}
}
