/*
 * Sends the status query and decodes its reply, a length byte followed by one flag byte. The
 * command class follows the same path as the RSSI command. Support comes from the capability set,
 * CreateCommand rejects unsupported use, and the two-byte request goes through the command
 * processor. The response class unpacks six flags from the low six bits of the flag byte, keeps
 * the consumed bytes for diagnostics and returns any bytes that follow. The response's ToBytes
 * packs the same flags back into the same two-byte layout.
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
using System.Text;
	internal class NfmiGetStatusV1Command : INfmiGetStatusV1Command, IIsSupportedCommand
	{

		public static byte ServiceId { get; } = 0x02;

		public static byte CmdId { get; } = 0x14;

		public static byte SubcmdId { get; } = 0x02;

		/// <summary>
		/// Equals the subcommand id, 2; support is present when the capabilities set contains it.
		/// </summary>
		public const int CapabilityBitIndex = 2;

		/// <summary>
		/// This query passes false for the programming-lock flag, while the RSSI and inject
		/// commands pass true.
		/// </summary>
		private readonly bool _isProgrammingLockRequired = false;

		private readonly IPiccoloCommandProcessor _commandProcessor;

		private readonly ICategorizedLogger _logger;

		public bool IsSupported { get; }


		public NfmiGetStatusV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			_logger = logger;

			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}


		public Task<INfmiGetStatusV1Response> GetStatusAsync()
		{
			// CreateCommand runs first, so an unsupported command throws before logging or
			// sending.
			var command = CreateCommand();
			_logger?.Debug("Executing NfmiGetStatusV1()");
			return _commandProcessor.ExecuteCommandAsync(command);
		}


		/// <summary>
		/// Handed to the command object as its decoder; it forwards to the static decoder with this
		/// instance's logger.
		/// </summary>
		private INfmiGetStatusV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

		public static INfmiGetStatusV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
		{
			var response = new NfmiGetStatusV1Response(responseFromAid, out remainingBytes);
			logger?.Debug($"Decoded {response}");
			return response;
		}

		public IPiccoloCommand<INfmiGetStatusV1Response> CreateCommand()
		{
			if (!IsSupported)
				throw new PiccoloProtocolCommandException("Command not supported");

			_logger?.Debug("Creating NfmiGetStatusV1()");
			return new ExtendedPacketizationPiccoloCommand<INfmiGetStatusV1Response>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
		}
		public static IReadOnlyList<byte> ToBytes()
		{
			// The request payload is the command id 0x14 followed by the subcommand id 0x02.
			return new List<byte> { 
				0x14, 
				0x02
			};
		}

		/// <summary>
		/// Both id bytes are read without a count check, so the segment must hold at least two
		/// bytes.
		/// </summary>
		public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Array[bytes.Offset] != CmdId)
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			if (bytes.Array[bytes.Offset+1] != SubcmdId)
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

			remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
		}
	}
	internal class NfmiGetStatusV1Response : INfmiGetStatusV1Response
	{
		private readonly ArraySegment<byte> _rawBytes;

		/// <remarks>Not Implemented: Dynamic length section</remarks>
		public NfmiGetStatusV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			var tuple = FromBytes(rawBytes, out remainingBytes);

			// Example: a length byte of 1, the flag byte and one trailing byte keep 2 of the 3
			// bytes.
			_rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
			Length = tuple.length;
			Ready = tuple.ready;
			PacketDetectMode = tuple.packetDetectMode;
			InNetwork = tuple.inNetwork;
			StreamTestMode = tuple.streamTestMode;
			BootloaderMode = tuple.bootloaderMode;
			HeldInReset = tuple.heldInReset;
		}

		/// <summary>Length (bytes) of the rest of the returned information (1)</summary>
		public byte Length { get; }

		/// <summary>Is the device ready for communication</summary>
		public bool Ready { get; }

		/// <summary>Is the device in packet detect mode</summary>
		public bool PacketDetectMode { get; }

		/// <summary>Is unit currently in a network</summary>
		public bool InNetwork { get; }

		/// <summary>Is unit currently in stream test mode</summary>
		public bool StreamTestMode { get; }

		/// <summary>Is unit currently in bootloader mode</summary>
		public bool BootloaderMode { get; }

		/// <summary>Is unit currently held in reset</summary>
		public bool HeldInReset { get; }

		public static IReadOnlyList<byte> ToBytes(bool ready, bool packetDetectMode, bool inNetwork, bool streamTestMode, bool bootloaderMode, bool heldInReset)
		{
			var rtnBytes = new List<byte>();
			// One flag byte follows, so the message is 2 bytes.
			var length = (byte)0x01;
			rtnBytes.Add(length);

			// Bits: 0x01 ready, 0x02 packet detect, 0x04 in network, 0x08 stream test, 0x10
			// bootloader, 0x20 held in reset. Bits 0x40 and 0x80 stay clear. Example: ready and
			// inNetwork alone give 0x05.
			var value = (byte)0;
			if (ready) value |= (byte)0x01;
			if (packetDetectMode) value |= (byte)0x02;
			if (inNetwork) value |= (byte)0x04;
			if (streamTestMode) value |= (byte)0x08;
			if (bootloaderMode) value |= (byte)0x10;
			if (heldInReset) value |= (byte)0x20;
			rtnBytes.Add(value);

			if (rtnBytes.Count < 1)
				rtnBytes.AddRange(new byte[1 - rtnBytes.Count]);
			return rtnBytes; // Fixed length section
		}

		public static (byte length, bool ready, bool packetDetectMode, bool inNetwork, bool streamTestMode, bool bootloaderMode, bool heldInReset) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Count < 1)
				throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for NfmiGetStatusV1");

			var length = bytes.Array[bytes.Offset];

			// A length of 1 needs at least 2 bytes; a length byte of 0 lets a lone length byte
			// pass.
			if (bytes.Count < length + 1)
				throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for NfmiGetStatusV1");
			// Every flag comes from the byte after the length byte. If the segment holds only the
			// length byte, every flag is false. Example: a flag byte of 0x21 sets Ready and
			// HeldInReset. Bits 0x40 and 0x80 are ignored.
			var ready = bytes.Count >= 2 && (bytes.Array[bytes.Offset+1] & (byte)0x01) != 0;

			var packetDetectMode = bytes.Count >= 2 && (bytes.Array[bytes.Offset+1] & (byte)0x02) != 0;

			var inNetwork = bytes.Count >= 2 && (bytes.Array[bytes.Offset+1] & (byte)0x04) != 0;

			var streamTestMode = bytes.Count >= 2 && (bytes.Array[bytes.Offset+1] & (byte)0x08) != 0;

			var bootloaderMode = bytes.Count >= 2 && (bytes.Array[bytes.Offset+1] & (byte)0x10) != 0;

			var heldInReset = bytes.Count >= 2 && (bytes.Array[bytes.Offset+1] & (byte)0x20) != 0;

			// Bytes after the length byte and its payload are the remainder; with none left, the
			// shared empty array is returned.
			remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

			return (length, ready, packetDetectMode, inNetwork, streamTestMode, bootloaderMode, heldInReset);
		}

		public override string ToString()
		{
			var rtn = new StringBuilder("NfmiGetStatusV1Response(");
			
			rtn.Append($"Length: {this.Length}");
			rtn.Append($", Ready: {this.Ready}");
			rtn.Append($", PacketDetectMode: {this.PacketDetectMode}");
			rtn.Append($", InNetwork: {this.InNetwork}");
			rtn.Append($", StreamTestMode: {this.StreamTestMode}");
			rtn.Append($", BootloaderMode: {this.BootloaderMode}");
			rtn.Append($", HeldInReset: {this.HeldInReset}");
			// The hex dump shows only the consumed bytes kept by the constructor.
			rtn.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
			rtn.Append(")");
			return rtn.ToString();
		}

		/// <remarks>
		///   Called by the command processor to retrieve the original bytes
		///   on a protocol stack error, so they can be used for diagnostics.
		/// </remarks>
		public IReadOnlyList<byte> GetBytes() => _rawBytes;
	}
}
