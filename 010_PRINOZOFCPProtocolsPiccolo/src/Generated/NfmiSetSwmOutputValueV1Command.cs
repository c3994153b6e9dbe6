/*
 * Builds, sends and decodes NfmiSetSwmOutputValueV1, a 4-byte frame carrying a pin number and a
 * pin value after the shared command and sub-command ids. SetSwmOutputValueAsync goes through
 * CreateCommand, which refuses the call unless capability bit 14 was present when the instance was
 * built, and passes the resulting command to the processor. FromBytes reads the two values back
 * from the same offsets ToBytes writes them to.
 */
#pragma warning disable 618
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using static System.FormattableString;
using static PRINOZO.Common.Extensions.System.ArrayExtensions;
using static PRINOZO.Common.Extensions.System.ObjectExtensions;
using static PRINOZO.FCP.Protocols.ArraySegmentExtensions;
using static PRINOZO.FCP.Protocols.Piccolo.Generated.PiccoloProtocolExtensions;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	internal class NfmiSetSwmOutputValueV1Command : INfmiSetSwmOutputValueV1Command, IIsSupportedCommand
	{
		#region Static members

		public const int CapabilityBitIndex = 14;

		public static byte ServiceId { get; } = 2;
		public static byte CmdId { get; } = 20;
		public static byte SubcmdId { get; } = 14;

		#endregion

		#region Private members

		/// <summary>
		/// Passed unchanged into each command CreateCommand builds, so this command asks for the
		/// programming lock.
		/// </summary>
		private readonly bool _isProgrammingLockRequired = true;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		private readonly ICategorizedLogger _logger;

		#endregion

		#region Construction

		public NfmiSetSwmOutputValueV1Command(
			IPiccoloCommandProcessor commandProcessor,
			ISet<int> capabilities,
			ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			_logger = logger;

			// A null capability set throws here rather than at first use; the result is fixed for
			// the instance's lifetime.
			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

		#endregion

		#region INfmiSetSwmOutputValueV1Command

		public bool IsSupported { get; }

		public Task SetSwmOutputValueAsync(byte pinNumber, byte pinValue)
		{
			// CreateCommand runs first, so the Executing line is logged only for a command that
			// passed its checks.
			var cmd = CreateCommand(pinNumber, pinValue);

			_logger?.Debug($"Executing NfmiSetSwmOutputValueV1(pinNumber: {pinNumber}, pinValue: {pinValue})");
			return _commandProcessor.ExecuteCommandAsync(cmd);
		}

		public IPiccoloCommand<INullResponse> CreateCommand(byte pinNumber, byte pinValue)
		{
			// Ensure command is supported by the FW version
			if (!IsSupported)
			{
				throw new PiccoloProtocolCommandException("Command not supported");
			}

			// Validation checks
			pinNumber.ThrowIfOutOfBounds(nameof(pinNumber), (byte)0, (byte)255);
			// Both bounds span the whole byte range, so any pinNumber or pinValue passes these
			// checks.
			pinValue.ThrowIfOutOfBounds(nameof(pinValue), (byte)0, (byte)255);

			_logger?.Debug($"Creating NfmiSetSwmOutputValueV1(pinNumber: {pinNumber}, pinValue: {pinValue})");
			return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(pinNumber, pinValue),_isProgrammingLockRequired);
		}

		/// <summary>
		/// Frame: byte 0 CmdId, 1 SubcmdId, 2 pinNumber, 3 pinValue, 4 bytes in all.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(byte pinNumber, byte pinValue)
		{
			var bytes = new List<byte>();

			// cmdId
			bytes.Add(CmdId);

			// subcmdId
			bytes.Add(SubcmdId);

			// pinNumber
			bytes.AddRange(pinNumber.ToBigEndianBytes(1));

			// pinValue
			bytes.AddRange(pinValue.ToBigEndianBytes(1));

			return bytes;
		}

		public static (byte pinNumber, byte pinValue) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			// Offsets are taken from the segment's Offset, so a frame in the middle of a larger
			// array is read in place.
			if (bytes.Array[bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}

			if (bytes.Array[bytes.Offset + 1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}

			// The pin bytes are returned as they are, with no range check.
			var pinNumber = bytes.Array[bytes.Offset + 2];
			var pinValue = bytes.Array[bytes.Offset + 3];

			// A segment of exactly 4 bytes leaves an empty remainder; a 6-byte one leaves its last
			// 2 bytes.
			remainingBytes = bytes.Count > 4
				? bytes.Skip(offset: 4)
				: EmptyByteArray;

			return (pinNumber, pinValue);
		}

		#endregion
	}
}
