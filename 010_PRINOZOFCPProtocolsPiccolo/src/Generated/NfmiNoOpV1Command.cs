/*
 * Builds, sends and decodes NfmiNoOpV1, a request with no arguments whose whole body is the
 * command id followed by the sub-command id. NoOpAsync calls CreateCommand, which refuses the call
 * unless capability bit 0 was present at construction, and hands the resulting command to the
 * processor. FromBytes checks the same two bytes and returns whatever follows them.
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
	///  Verify the Piccolo's service is running
	/// </summary>
	internal class NfmiNoOpV1Command : INfmiNoOpV1Command, IIsSupportedCommand
	{
		#region Static members

		public const int CapabilityBitIndex = 0;

		public static byte ServiceId { get; } = 2;
		public static byte CmdId { get; } = 20;
		public static byte SubcmdId { get; } = 0;

		#endregion

		#region Private members

		/// <summary>
		/// Never assigned, so it stays false. Unlike the other commands in this group, this one
		/// does not ask for the programming lock.
		/// </summary>
		private readonly bool _isProgrammingLockRequired;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		private readonly ICategorizedLogger _logger;

		#endregion

		#region Construction

		public NfmiNoOpV1Command(
			IPiccoloCommandProcessor commandProcessor,
			ISet<int> capabilities,
			ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			_logger = logger;

			// Computed once here; a later change to the capability set does not affect it.
			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

		#endregion

		#region INfmiNoOpV1Command

		public bool IsSupported { get; }

		public Task NoOpAsync()
		{
			// Built first, so an unsupported command throws before the Executing log line.
			var cmd = CreateCommand();

			_logger?.Debug($"Executing NfmiNoOpV1()");
			return _commandProcessor.ExecuteCommandAsync(cmd);
		}

		public IPiccoloCommand<INullResponse> CreateCommand()
		{
			// Ensure command is supported by the FW version
			if (!IsSupported)
			{
				throw new PiccoloProtocolCommandException("Command not supported");
			}

			_logger?.Debug($"Creating NfmiNoOpV1()");
			return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(),_isProgrammingLockRequired);
		}

		public static IReadOnlyList<byte> ToBytes()
		{
			var bytes = new List<byte>();

			// cmdId
			bytes.Add(CmdId);

			// subcmdId
			bytes.Add(SubcmdId);

			// The frame is always 2 bytes long.
			return bytes;
		}

		public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			// The two id bytes are read relative to the segment's Offset, so the frame may start
			// inside a larger array.
			if (bytes.Array[bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}

			if (bytes.Array[bytes.Offset + 1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}

			// A segment of exactly 2 bytes leaves an empty remainder; a 5-byte one leaves its last
			// 3 bytes.
			remainingBytes = bytes.Count > 2
				? bytes.Skip(offset: 2)
				: EmptyByteArray;
		}

		#endregion
	}
}
