using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	////SYSTEM SERVICE

	/// <summary>
	/// SysSetTestModeV1b fully implements the SysSetTestMode command for the Piccolo protocol (service ID 2, command ID 16 and sub-command ID 31).
	/// </summary>
	internal class SysSetTestModeV1bCommand : ISysSetTestModeV1bCommand, IIsSupportedCommand
	{
		/// <summary>
		/// Capability index checked against the device's reported capability set; if absent,
		/// CreateCommand refuses to build the command.
		/// </summary>
		public const int CapabilityBitIndex = 59;

		//***********************************************************************************
		//  MEMBERS
		//***********************************************************************************

		private readonly bool _isProgrammingLockRequired;

		private readonly IPiccoloCommandProcessor _commandProcessor;

		private readonly ICategorizedLogger _logger;        

		public bool IsSupported { get; }

		//***********************************************************************************
		//  CTORS DTORS
		//***********************************************************************************
		         
		public SysSetTestModeV1bCommand(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger @logger)
		{
			_commandProcessor = commandProcessor;
			_logger = @logger;
			// Support is fixed at construction, so a capability set that changes later is not seen
			// by this instance.
			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

		//***********************************************************************************
		//  METHODS
		//***********************************************************************************


		/// <summary>
		/// SetTestModeAsync will send a command to the device to set the test mode - this will cause the device to reboot
		/// </summary>
		/// <param name="flags">Bit flags for the command (reserved for future use and must be zero)</param>
		/// <param name="payloadLength">The number of bytes to write in the data (limited to 15 bytes to comply with Piccolo Protocol restrictions). The application data starts 16 bytes from the start of the test mode region in memory.</param>
		public Task SetTestModeAsync(
			SysSetTestModeV1bFlags flags,
			byte payloadLength)
		{
			// CreateCommand runs first so an unsupported command or an out-of-range length throws
			// before anything is logged or sent.
			var command = CreateCommand(flags, payloadLength);
			_logger?.Debug($"Executing SysSetTestModeV1b(flags: SysSetTestModeV1bFlags.{flags}, payloadLength: {payloadLength})");
			return _commandProcessor.ExecuteCommandAsync<INullResponse>(command);
		}

		/// <summary>
		/// Encode the command
		/// </summary>
		/// <param name="flags">Bit flags for the command (reserved for future use and must be zero)</param>
		/// <param name="payloadLength">The number of bytes to write in the data (limited to 15 bytes to comply with Piccolo Protocol restrictions). The application data starts 16 bytes from the start of the test mode region in memory.</param>
		public IPiccoloCommand<INullResponse> CreateCommand(
			SysSetTestModeV1bFlags flags,
			byte payloadLength)
		{
			if (!IsSupported)
			{
				throw new PiccoloProtocolCommandException("Command not supported");
			}
			// Only 0 to 15 pass; FromBytes keeps just the low four bits of this byte, so a larger
			// value would not survive a round trip.
			payloadLength.ThrowIfOutOfBounds(nameof(payloadLength), (byte)0, (byte)15);

			_logger?.Debug($"Creating SysSetTestModeV1b(flags: SysSetTestModeV1bFlags.{flags}, payloadLength: {payloadLength})");
			return new ExtendedPacketizationPiccoloCommandWithNullResponse(
				(PiccoloServiceType)ServiceId, 
				ToBytes(flags, payloadLength), 
				_isProgrammingLockRequired
				);
		}

		////SYSTEM SERVICE

		public static IReadOnlyList<byte> ToBytes(
			SysSetTestModeV1bFlags flags,
			byte payloadLength)
        {
            // The flags are written as a single byte, so only the low eight bits of the enum value
            // reach the wire.
            static IEnumerable<byte> FlagsBigEndianBytes(SysSetTestModeV1bFlags flags) => ((int)flags).ToBigEndianBytes(1);

            var data = new List<byte>
            {
                CmdId,
                SubcmdId,
            };

            // Counts the bytes after the length byte: one flags byte plus one payloadLength byte.
            byte cmdLength = 2;
            {
                    // Wire layout: cmdId 16, subcmdId 31, length 2, flags, payloadLength, giving
                    // five bytes in total.
                    data.Add(cmdLength);
                    data.AddRange(FlagsBigEndianBytes(flags));
                    data.Add(payloadLength);
            }
            return data;
        }

		public static (byte length, SysSetTestModeV1bFlags flags, byte payloadLength) FromBytes(
			ArraySegment<byte> bytes,
			out ArraySegment<byte> remainingBytes)
		{
			// Bytes 0 to 2 are read without a count check, so the segment must hold at least three
			// bytes.
			if (bytes.Array[bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}

			if (bytes.Array[bytes.Offset + 1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}

			var length = bytes.Array[bytes.Offset + 2];
			int flags0;
			// A missing flags byte decodes as zero flags rather than throwing.
			if (bytes.Count >= 4)
			{
				flags0 = bytes.Array[bytes.Offset + 3];
			}
			else
			{
				flags0 = 0;
			}
			var flags = (SysSetTestModeV1bFlags)flags0;
			// Only the low four bits are kept, matching the 0 to 15 range enforced on encode; with
			// fewer than five bytes the value is 0.
			byte payloadLength = bytes.Count < 5 ? (byte)0 : (byte)((byte)(bytes.Array[bytes.Offset + 4]) & 0b1111);
			// Anything past the three header bytes plus the declared length is handed back; for
			// example, length 2 in a seven-byte segment leaves bytes 5 and 6.
			remainingBytes = bytes.Count > (length+3) ? bytes.Skip(length+ 3) : PiccoloProtocolExtensions.EmptyByteArray;
			return (length, flags, payloadLength);
		}

		public static byte ServiceId { get; } = (byte)2;
		public static byte CmdId { get; } = (byte)16;
		public static byte SubcmdId { get; } = (byte)31;
	}
}
