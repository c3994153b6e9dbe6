/*
 * Builds, sends and decodes NfmiStartAudioStreamTestV1, a 7-byte frame. It holds three plain byte
 * values (coil voltage, carrier multiplier and id), then a role and a stream type written as one
 * byte each. StartAudioStreamTestAsync goes through CreateCommand, which refuses the call unless
 * capability bit 10 was present when the instance was built. CreateCommand then runs its range
 * checks and wraps the ToBytes frame in a command for the processor. FromBytes reads the same five
 * fields back from fixed offsets and returns whatever follows the frame.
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
	internal class NfmiStartAudioStreamTestV1Command : INfmiStartAudioStreamTestV1Command, IIsSupportedCommand
	{
		#region Static members

		public const int CapabilityBitIndex = 10;

		public static byte ServiceId { get; } = 2;
		public static byte CmdId { get; } = 20;
		public static byte SubcmdId { get; } = 10;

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

		public NfmiStartAudioStreamTestV1Command(
			IPiccoloCommandProcessor commandProcessor,
			ISet<int> capabilities,
			ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			_logger = logger;

			// Fixed at construction; the capability set is not consulted again.
			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

		#endregion

		#region INfmiStartAudioStreamTestV1Command

		public bool IsSupported { get; }

		public Task StartAudioStreamTestAsync(byte coilVoltage, byte carrierMultiplier, byte id, NfmiStartAudioStreamTestRolesV1 role, NfmiStartAudioStreamTestStreamTypesV1 streamType)
		{
			// Built first, so a rejected call throws before the Executing log line and before the
			// processor sees anything.
			var cmd = CreateCommand(coilVoltage, carrierMultiplier, id, role, streamType);

			_logger?.Debug($"Executing NfmiStartAudioStreamTestV1(coilVoltage: {coilVoltage}, carrierMultiplier: {carrierMultiplier}, id: {id}, role: NfmiStartAudioStreamTestRolesV1.{role}, streamType: NfmiStartAudioStreamTestStreamTypesV1.{streamType})");
			return _commandProcessor.ExecuteCommandAsync(cmd);
		}

		public IPiccoloCommand<INullResponse> CreateCommand(byte coilVoltage, byte carrierMultiplier, byte id, NfmiStartAudioStreamTestRolesV1 role, NfmiStartAudioStreamTestStreamTypesV1 streamType)
		{
			// Ensure command is supported by the FW version
			if (!IsSupported)
			{
				throw new PiccoloProtocolCommandException("Command not supported");
			}

			// Validation checks
			coilVoltage.ThrowIfOutOfBounds(nameof(coilVoltage), (byte)0, (byte)255);
			// These bounds cover every byte value, so coilVoltage, carrierMultiplier and id always
			// pass.
			carrierMultiplier.ThrowIfOutOfBounds(nameof(carrierMultiplier), (byte)0, (byte)255);
			id.ThrowIfOutOfBounds(nameof(id), (byte)0, (byte)255);

			// role and streamType get no bounds check here and go to ToBytes as given.
			_logger?.Debug($"Creating NfmiStartAudioStreamTestV1(coilVoltage: {coilVoltage}, carrierMultiplier: {carrierMultiplier}, id: {id}, role: NfmiStartAudioStreamTestRolesV1.{role}, streamType: NfmiStartAudioStreamTestStreamTypesV1.{streamType})");
			return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(coilVoltage, carrierMultiplier, id, role, streamType),_isProgrammingLockRequired);
		}

		/// <summary>
		/// Frame: byte 0 CmdId, 1 SubcmdId, 2 coilVoltage, 3 carrierMultiplier, 4 id, 5 role, 6
		/// streamType, 7 bytes in all.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(byte coilVoltage, byte carrierMultiplier, byte id, NfmiStartAudioStreamTestRolesV1 role, NfmiStartAudioStreamTestStreamTypesV1 streamType)
		{
			var bytes = new List<byte>();

			// cmdId
			bytes.Add(CmdId);

			// subcmdId
			bytes.Add(SubcmdId);

			// coilVoltage
			bytes.AddRange(coilVoltage.ToBigEndianBytes(1));

			// carrierMultiplier
			bytes.AddRange(carrierMultiplier.ToBigEndianBytes(1));

			// id
			bytes.AddRange(id.ToBigEndianBytes(1));

			// role
			bytes.AddRange(((int)role).ToBigEndianBytes(1));

			// streamType
			bytes.AddRange(((int)streamType).ToBigEndianBytes(1));

			return bytes;
		}

		public static (byte coilVoltage, byte carrierMultiplier, byte id, NfmiStartAudioStreamTestRolesV1 role, NfmiStartAudioStreamTestStreamTypesV1 streamType) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			// Offsets are relative to the segment's Offset, so a frame can be read in place inside
			// a larger array.
			if (bytes.Array[bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}

			if (bytes.Array[bytes.Offset + 1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}

			var coilVoltage = bytes.Array[bytes.Offset + 2];
			var carrierMultiplier = bytes.Array[bytes.Offset + 3];
			var id = bytes.Array[bytes.Offset + 4];
			// Role and stream type are each cast from one byte. Any byte value is accepted,
			// including ones with no named member of the enum.
			var role = (NfmiStartAudioStreamTestRolesV1)bytes.Array[bytes.Offset + 5];
			var streamType = (NfmiStartAudioStreamTestStreamTypesV1)bytes.Array[bytes.Offset + 6];

			// A segment of exactly 7 bytes leaves an empty remainder; a 9-byte one leaves its last
			// 2 bytes.
			remainingBytes = bytes.Count > 7
				? bytes.Skip(offset: 7)
				: EmptyByteArray;

			return (coilVoltage, carrierMultiplier, id, role, streamType);
		}

		#endregion
	}
}
