/*
 * Builds, sends and decodes NfmiStartAudioQualityTestV1, whose only argument is a block count
 * packed into 3 bytes after the command and sub-command ids. StartAudioQualityTestAsync calls
 * CreateCommand, which refuses the call unless capability bit 12 was present at construction. It
 * also limits the count to what 3 bytes can hold, then hands the command to the processor.
 * FromBytes reads the 3-byte count back from offset 2.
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
	internal class NfmiStartAudioQualityTestV1Command : INfmiStartAudioQualityTestV1Command, IIsSupportedCommand
	{
		#region Static members

		public const int CapabilityBitIndex = 12;

		public static byte ServiceId { get; } = 2;
		public static byte CmdId { get; } = 20;
		public static byte SubcmdId { get; } = 12;

		#endregion

		#region Private members

		/// <summary>
		/// Passed unchanged to every command built here; it is true for this command.
		/// </summary>
		private readonly bool _isProgrammingLockRequired = true;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		private readonly ICategorizedLogger _logger;

		#endregion

		#region Construction

		public NfmiStartAudioQualityTestV1Command(
			IPiccoloCommandProcessor commandProcessor,
			ISet<int> capabilities,
			ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			_logger = logger;

			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

		#endregion

		#region INfmiStartAudioQualityTestV1Command

		public bool IsSupported { get; }

		public Task StartAudioQualityTestAsync(uint blocks)
		{
			// Built before logging, so a count that is out of range throws before the Executing
			// line.
			var cmd = CreateCommand(blocks);

			_logger?.Debug($"Executing NfmiStartAudioQualityTestV1(blocks: {blocks})");
			return _commandProcessor.ExecuteCommandAsync(cmd);
		}

		public IPiccoloCommand<INullResponse> CreateCommand(uint blocks)
		{
			// Ensure command is supported by the FW version
			if (!IsSupported)
			{
				throw new PiccoloProtocolCommandException("Command not supported");
			}

			// Validation checks
			blocks.ThrowIfOutOfBounds(nameof(blocks), 0U, 16777215U);

			// The upper bound 16777215 is 2^24 - 1, the largest count 3 bytes can hold. A count of
			// 16777216 would need a fourth byte and is rejected by the check above.
			_logger?.Debug($"Creating NfmiStartAudioQualityTestV1(blocks: {blocks})");
			return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(blocks),_isProgrammingLockRequired);
		}

		public static IReadOnlyList<byte> ToBytes(uint blocks)
		{
			var bytes = new List<byte>();

			// cmdId
			bytes.Add(CmdId);

			// subcmdId
			bytes.Add(SubcmdId);

			// blocks
			bytes.AddRange(blocks.ToBigEndianBytes(3));

			// The frame is 5 bytes: the two ids followed by the 3-byte count.
			return bytes;
		}

		public static uint FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Array[bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}

			if (bytes.Array[bytes.Offset + 1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}

			// Reads the count from bytes 2 to 4, where ToBytes writes it.
			var blocks = bytes.GetUInt24(2, true);

			// A segment of exactly 5 bytes leaves an empty remainder; a 7-byte one leaves its last
			// 2 bytes.
			remainingBytes = bytes.Count > 5
				? bytes.Skip(offset: 5)
				: EmptyByteArray;

			return blocks;
		}

		#endregion
	}
}
