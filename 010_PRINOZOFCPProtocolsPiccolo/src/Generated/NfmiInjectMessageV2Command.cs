/*
 * Builds, sends and decodes the NfmiInjectMessageV2 request: a direction flag, a 6-byte e2eHeader,
 * a one-byte e2eCmdId and an 8-byte e2ePayload, placed after the shared service, command and
 * sub-command ids. InjectMessageAsync goes through CreateCommand. CreateCommand refuses the call
 * when the capability set given to the constructor lacks bit 15, checks both buffers, and wraps
 * the ToBytes frame in a command for the processor to run. FromBytes is the inverse of ToBytes: it
 * reads an 18-byte frame from the start of a segment and hands back whatever follows it.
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
	///  Sends a message to the NFMI.
	/// </summary>
	internal class NfmiInjectMessageV2Command : INfmiInjectMessageV2Command, IIsSupportedCommand
	{
		#region Static members

		/// <summary>
		/// Looked up once, in the constructor, in the capability set. It is a separate number from
		/// SubcmdId, so changing one does not change the other.
		/// </summary>
		public const int CapabilityBitIndex = 15;

		public static byte ServiceId { get; } = 2;
		public static byte CmdId { get; } = 20;
		public static byte SubcmdId { get; } = 6;

		#endregion

		#region Private members

		/// <summary>
		/// Passed unchanged into each command CreateCommand builds, so this command always asks for
		/// the programming lock.
		/// </summary>
		private readonly bool _isProgrammingLockRequired = true;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		private readonly ICategorizedLogger _logger;

		#endregion

		#region Construction

		public NfmiInjectMessageV2Command(
			IPiccoloCommandProcessor commandProcessor,
			ISet<int> capabilities,
			ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			_logger = logger;

			// Fixed for the lifetime of the instance. A null capability set throws here rather
			// than at first use.
			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

		#endregion

		#region INfmiInjectMessageV2Command

		public bool IsSupported { get; }

		public Task InjectMessageAsync(bool toNfmi, IReadOnlyList<byte> e2eHeader, E2eCommandIds e2eCmdId, IReadOnlyList<byte> e2ePayload)
		{
			// The command is built before the Executing log line, so a rejected call throws
			// without logging and without reaching the processor.
			var cmd = CreateCommand(toNfmi, e2eHeader, e2eCmdId, e2ePayload);

			_logger?.Debug($"Executing NfmiInjectMessageV2(toNfmi: {toNfmi}, e2eHeader: {e2eHeader.ToHexString(" ")}, e2eCmdId: E2eCommandIds.{e2eCmdId}, e2ePayload: {e2ePayload.ToHexString(" ")})");
			return _commandProcessor.ExecuteCommandAsync(cmd);
		}

		public IPiccoloCommand<INullResponse> CreateCommand(bool toNfmi, IReadOnlyList<byte> e2eHeader, E2eCommandIds e2eCmdId, IReadOnlyList<byte> e2ePayload)
		{
			// Ensure command is supported by the FW version
			if (!IsSupported)
			{
				// Thrown before any argument is looked at, so an unsupported command reports this
				// even when the buffers are also bad.
				throw new PiccoloProtocolCommandException("Command not supported");
			}

			// Validation checks
			e2eHeader.ThrowIfNull(nameof(e2eHeader));
			// The header must be exactly 6 bytes; a 5- or 7-byte list is rejected with
			// ArgumentOutOfRangeException.
			if (e2eHeader.Count != 6) throw new ArgumentOutOfRangeException(nameof(e2eHeader), Invariant($"Invalid data length of '{e2eHeader.Count}'. The buffer should have at least {6} byte(s) and at most {6} byte(s)."));
			e2ePayload.ThrowIfNull(nameof(e2ePayload));
			// Likewise the payload must be exactly 8 bytes.
			if (e2ePayload.Count != 8) throw new ArgumentOutOfRangeException(nameof(e2ePayload), Invariant($"Invalid data length of '{e2ePayload.Count}'. The buffer should have at least {8} byte(s) and at most {8} byte(s)."));

			_logger?.Debug($"Creating NfmiInjectMessageV2(toNfmi: {toNfmi}, e2eHeader: {e2eHeader.ToHexString(" ")}, e2eCmdId: E2eCommandIds.{e2eCmdId}, e2ePayload: {e2ePayload.ToHexString(" ")})");
			return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(toNfmi, e2eHeader, e2eCmdId, e2ePayload), _isProgrammingLockRequired);
		}

		/// <summary>
		/// Lays the frame out as byte 0 CmdId, 1 SubcmdId, 2 direction flag, 3 to 8 header, 9
		/// e2eCmdId, 10 to 17 payload, 18 bytes in all, matching the offsets FromBytes reads.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(bool toNfmi, IReadOnlyList<byte> e2eHeader, E2eCommandIds e2eCmdId, IReadOnlyList<byte> e2ePayload)
		{
			var bytes = new List<byte>();

			// cmdId
			bytes.Add(CmdId);

			// subcmdId
			bytes.Add(SubcmdId);

			// toNfmi
			byte toNfmiByte = 0;
			// Only bit 0 carries the flag, so the byte is 1 when toNfmi is true and 0 otherwise.
			if (toNfmi)
			{
				toNfmiByte |= (byte)1;
			}
			bytes.Add(toNfmiByte);

			// e2eHeader
			if (e2eHeader.Count != 6) throw new ArgumentOutOfRangeException(nameof(e2eHeader), Invariant($"Invalid data length of '{e2eHeader.Count}'. The buffer should have at least {6} byte(s) and at most {6} byte(s)."));
			// Copied after the same 6-byte check CreateCommand makes, so a direct call to ToBytes
			// also fills exactly bytes 3 to 8.
			bytes.AddRange(e2eHeader);

			// e2eCmdId
			bytes.AddRange(((int)e2eCmdId).ToBigEndianBytes(1));

			// e2ePayload
			if (e2ePayload.Count != 8) throw new ArgumentOutOfRangeException(nameof(e2ePayload), Invariant($"Invalid data length of '{e2ePayload.Count}'. The buffer should have at least {8} byte(s) and at most {8} byte(s)."));
			// The payload fills bytes 10 to 17, after the one-byte e2eCmdId at byte 9.
			bytes.AddRange(e2ePayload);

			return bytes;
		}

		public static (bool toNfmi, IReadOnlyList<byte> e2eHeader, E2eCommandIds e2eCmdId, IReadOnlyList<byte> e2ePayload) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			// A segment shorter than 18 bytes is rejected before any indexing, so the fixed
			// offsets below stay inside it.
			if (bytes.Count < 18) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for NfmiInjectMessageV2");
			// Offsets are relative to the segment's Offset, so a frame can be read in place in the
			// middle of a larger array.
			if (bytes.Array[bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}

			if (bytes.Array[bytes.Offset + 1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}

			// Only bit 0 is read; any other bits in byte 2 are ignored.
			var toNfmi = (bytes.Array[bytes.Offset + 2] & (1 << 0)) != 0;
			var e2eHeader = bytes.TakeRange(start: 3, end: 9).ToArray();
			if (e2eHeader.Length < 6) throw new ArgumentOutOfRangeException(nameof(e2eHeader), Invariant($"Bytes count is less than expected array length {6}."));
			// Any byte value is cast to E2eCommandIds, including values with no named member.
			var e2eCmdId = (E2eCommandIds)bytes.Array[bytes.Offset + 9];
			var e2ePayload = bytes.TakeRange(start: 10, end: 18).ToArray();
			if (e2ePayload.Length < 8) throw new ArgumentOutOfRangeException(nameof(e2ePayload), Invariant($"Bytes count is less than expected array length {8}."));

			// A segment of exactly 18 bytes gives an empty remainder; a 20-byte segment leaves its
			// last 2 bytes.
			remainingBytes = bytes.Count > 18
				? bytes.Skip(offset: 18)
				: EmptyByteArray;

			return (toNfmi, e2eHeader, e2eCmdId, e2ePayload);
		}

		#endregion
	}
}
