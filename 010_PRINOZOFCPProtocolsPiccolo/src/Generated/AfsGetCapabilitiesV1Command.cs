/*
 * Builds and sends the AFS get-capabilities request, a single CmdId byte 0x21 on service 2, whose
 * reply is a set of integers. The command is enabled only when the constructor's capability set
 * contains bit 1; CreateCommand throws otherwise. Unlike the get-attributes request, no decoder is
 * passed in; reply handling is left to ExtendedPacketizationPiccoloCommandReturningSetOfInts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
	internal class AfsGetCapabilitiesV1Command : IAfsGetCapabilitiesV1Command, IIsSupportedCommand {
		public static byte ServiceId { get; } = 2;
		public static byte CmdId { get; } = 0x21;
		public const Int32 CapabilityBitIndex = 1;

		private readonly Boolean _isProgrammingLockRequired;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		private readonly ICategorizedLogger _logger;
		public Boolean IsSupported { get; }

		public AfsGetCapabilitiesV1Command(
			IPiccoloCommandProcessor commandProcessor,
			ISet<Int32> capabilities,
			ICategorizedLogger logger) {

			_commandProcessor = commandProcessor;
			_logger = logger;
			this.IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

		/// <summary>
		/// Throws before anything is sent if the command is not supported.
		/// </summary>
		public Task<ISet<Int32>> GetCapabilitiesAsync() {

			var command = CreateCommand();

			_logger?.Debug($"Executing AfsGetCapabilitiesV1()");

			return _commandProcessor.ExecuteCommandAsync<ISet<Int32>>(command);
		}

		public IPiccoloCommand<ISet<Int32>> CreateCommand() {

			if (!IsSupported) {
				throw new PiccoloProtocolCommandException("Command not supported");
			}

			_logger?.Debug($"Creating AfsGetCapabilitiesV1()");

			return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
				(PiccoloServiceType)ServiceId,
				ToBytes(),
				_isProgrammingLockRequired
			);
		}

		public static IReadOnlyList<byte> ToBytes() {

			var bytes = new List<byte> { CmdId };

			return bytes;
		}

		/// <summary>
		/// Checks the single command byte and returns anything after it as the remainder; there are
		/// no fields to decode.
		/// </summary>
		public static void FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes) {
			if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");

			remainingBytes = bytes.Count > 1
				? bytes.Skip(1)
				: PiccoloProtocolExtensions.EmptyByteArray;
		}
	}
}
