/*
 * Sends a nine-byte message with the toNfmi flag and expects a reply with no payload.
 * InjectMessageAsync builds the command through CreateCommand. CreateCommand checks support,
 * rejects a null or wrongly sized message, and wraps the ToBytes output in a null-response command
 * created with the programming-lock flag set. FromBytes reads the same request layout back and
 * returns what follows it.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using System.Linq;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
	internal class NfmiInjectMessageV1Command : INfmiInjectMessageV1Command, IIsSupportedCommand
	{

		public static byte ServiceId { get; } = 0x02;

		public static byte CmdId { get; } = 0x14;

		public static byte SubcmdId { get; } = 0x06;

		public const int CapabilityBitIndex = 6;

		private readonly bool _isProgrammingLockRequired = true;

		private readonly IPiccoloCommandProcessor _commandProcessor;

		private readonly ICategorizedLogger _logger;

		public bool IsSupported { get; }


		public NfmiInjectMessageV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			_logger = logger;

			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}


		public Task InjectMessageAsync(bool toNfmi, IReadOnlyList<byte> e2eMsg)
		{
			var command = CreateCommand(toNfmi, e2eMsg);
			// The log line renders e2eMsg as hex; by this point CreateCommand has already rejected
			// a null message.
			_logger?.Debug($"Executing NfmiInjectMessageV1(toNfmi: {toNfmi}, e2eMsg: {e2eMsg.ToHexString(" ")})");
			return _commandProcessor.ExecuteCommandAsync(command);
		}

		public IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateCommand(bool toNfmi, IReadOnlyList<byte> e2eMsg)
		{
			if (!IsSupported)
				throw new PiccoloProtocolCommandException("Command not supported");

			e2eMsg.ThrowIfNull(nameof(e2eMsg));
			// Only exactly 9 bytes pass; the "at least" and "at most" limits in the message are
			// the same number.
			if (e2eMsg.Count != 9)
				throw new ArgumentOutOfRangeException(nameof(e2eMsg), $"Invalid data length of '{e2eMsg.Count}'. The buffer should have at least 9 byte(s) and at most 9 byte(s).");

			_logger?.Debug($"Creating NfmiInjectMessageV1(toNfmi: {toNfmi}, e2eMsg: {e2eMsg.ToHexString(" ")})");
			// No decoder is passed; the reply is typed as a null response.
			return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(toNfmi, e2eMsg), _isProgrammingLockRequired);
		}
		/// <summary>
		/// Layout: 0x14, 0x06, a flag byte with toNfmi in bit 0x01, then the 9 message bytes, 12
		/// bytes in all. The size is checked here too, so callers that skip CreateCommand get the
		/// same error.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(bool toNfmi, IReadOnlyList<byte> e2eMsg)
		{
			var rtnBytes = new List<byte>();
			rtnBytes.Add(0x14);
			rtnBytes.Add(0x06);

			var value = (byte)0;
			if (toNfmi) value |= (byte)0x01;
			rtnBytes.Add(value);
			if (e2eMsg.Count != 9)
				throw new ArgumentOutOfRangeException(nameof(e2eMsg), $"Invalid data length of '{e2eMsg.Count}'. The buffer should have at least 9 byte(s) and at most 9 byte(s).");
				
			rtnBytes.AddRange(e2eMsg);
			return rtnBytes;
		}

		public static (bool toNfmi, IReadOnlyList<byte> e2eMsg) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Array[bytes.Offset] != CmdId)
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			if (bytes.Array[bytes.Offset+1] != SubcmdId)
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			// Only bit 0x01 of the flag byte is read; the other bits are ignored.
			var toNfmi = (bytes.Array[bytes.Offset+2] & (byte)0x01) != 0;

			// The message bytes follow the flag byte, and fewer than 9 raise an error. Anything
			// after the 12-byte request is returned as the remainder.
			var e2eMsg = bytes.TakeRange(3, 12).ToArray();
			if (e2eMsg.Length < 9)
				throw new ArgumentOutOfRangeException(nameof(e2eMsg), $"Bytes count is less than expected array length 9.");
			remainingBytes = bytes.Count > 12 ? bytes.Skip(12) : PiccoloProtocolExtensions.EmptyByteArray;

			return (toNfmi, e2eMsg);
		}
	}
}
