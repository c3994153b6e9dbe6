/*
 * Builds, sends and decodes NfmiSetControlFlagsV1, which carries a set-or-clear flag and a 16-bit
 * control-flag value. SetControlFlagsAsync goes through CreateCommand, which refuses the call
 * unless capability bit 4 was present at construction and wraps the ToBytes frame in a command for
 * the processor. The frame holds a count byte that FromBytes uses to find where the next frame
 * starts, so ToBytes and FromBytes must agree on its value.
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
	/// <summary>
	///  Perform an operation on the Piccolo's control flags.
	/// </summary>
	internal class NfmiSetControlFlagsV1Command : INfmiSetControlFlagsV1Command, IIsSupportedCommand
	{
		#region Static members

		public const int CapabilityBitIndex = 4;

		public static byte ServiceId { get; } = 2;
		public static byte CmdId { get; } = 20;
		public static byte SubcmdId { get; } = 4;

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

		public NfmiSetControlFlagsV1Command(
			IPiccoloCommandProcessor commandProcessor,
			ISet<int> capabilities,
			ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			_logger = logger;

			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

		#endregion

		#region INfmiSetControlFlagsV1Command

		public bool IsSupported { get; }

		public Task SetControlFlagsAsync(bool setBitsToOne, NfmiSetControlFlagsV1ControlFlags controlFlags)
		{
			// Built before logging, so an unsupported call throws without writing the Executing
			// line.
			var cmd = CreateCommand(setBitsToOne, controlFlags);

			_logger?.Debug($"Executing NfmiSetControlFlagsV1(setBitsToOne: {setBitsToOne}, controlFlags: NfmiSetControlFlagsV1ControlFlags.{controlFlags})");
			return _commandProcessor.ExecuteCommandAsync(cmd);
		}

		public IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, NfmiSetControlFlagsV1ControlFlags controlFlags)
		{
			// Ensure command is supported by the FW version
			if (!IsSupported)
			{
				throw new PiccoloProtocolCommandException("Command not supported");
			}

			_logger?.Debug($"Creating NfmiSetControlFlagsV1(setBitsToOne: {setBitsToOne}, controlFlags: NfmiSetControlFlagsV1ControlFlags.{controlFlags})");
			return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(setBitsToOne, controlFlags),_isProgrammingLockRequired);
		}

		/// <summary>
		/// Layout: byte 0 CmdId, 1 SubcmdId, 2 the count of bytes that follow (3), 3 the set flag,
		/// 4 and 5 the control flags, 6 bytes in all.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(bool setBitsToOne, NfmiSetControlFlagsV1ControlFlags controlFlags)
		{
			var bytes = new List<byte>();

			// cmdId
			bytes.Add(CmdId);

			// subcmdId
			bytes.Add(SubcmdId);

			// nibblesToSet
			byte numberOfBits = 3;
			// The value 3 counts the flag byte and the two control-flag bytes after it. FromBytes
			// adds 3 to this count to skip the whole frame.
			bytes.Add(numberOfBits);

			// setBitsToOne
			byte setBitsToOneByte = 0;
			if (setBitsToOne)
			{
				// Only bit 0 is used: 1 when setBitsToOne is true, 0 otherwise.
				setBitsToOneByte |= (byte)(1 << 0);
			}
			bytes.Add(setBitsToOneByte);

			// controlFlags
			bytes.AddRange(((int)controlFlags).ToBigEndianBytes(2));

			return bytes;
		}

		public static (byte nibblesToSet, bool setBitsToOne, NfmiSetControlFlagsV1ControlFlags controlFlags) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Array[bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}

			if (bytes.Array[bytes.Offset + 1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}

			// Only the low 4 bits are kept, so the count is 0 to 15 whatever the high bits hold.
			var nibblesToSet = (byte)(bytes.Array[bytes.Offset + 2] & 0xF);
			// A segment shorter than 4 bytes yields false instead of reading the flag byte.
			var setBitsToOne = bytes.Count >= 4
				? (bytes.Array[bytes.Offset + 3] & (1 << 0)) != 0
				: ((default(bool)));
			// Likewise the flags fall back to the enum's default of 0 when fewer than 6 bytes are
			// present.
			var controlFlags = bytes.Count >= 6
				? (NfmiSetControlFlagsV1ControlFlags)bytes.GetUInt16(4, true)
				: ((default(NfmiSetControlFlagsV1ControlFlags)));

			// The frame length is nibblesToSet plus 3. With the count of 3 written by ToBytes, a
			// 6-byte segment leaves nothing and an 8-byte one leaves its last 2 bytes.
			remainingBytes = bytes.Count > nibblesToSet + 3
				? bytes.Skip(offset: nibblesToSet + 3)
				: EmptyByteArray;

			return (nibblesToSet, setBitsToOne, controlFlags);
		}

		#endregion
	}
}
