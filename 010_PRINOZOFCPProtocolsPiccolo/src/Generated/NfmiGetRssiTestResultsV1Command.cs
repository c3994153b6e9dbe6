/*
 * Sends the RSSI test-results query and decodes its reply. The command class sets its support flag
 * once, from the capability set given at construction. GetRssiTestResultsAsync builds the request
 * through CreateCommand and passes it to the command processor, and the command object carries
 * ResponseDecoder for the reply. The request is two bytes, the command and subcommand ids, and it
 * is created with the programming-lock flag set. The response class parses a length byte followed
 * by two 32-bit values and keeps the consumed bytes for diagnostics.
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
	internal class NfmiGetRssiTestResultsV1Command : INfmiGetRssiTestResultsV1Command, IIsSupportedCommand
	{

		public static byte ServiceId { get; } = 0x02;

		public static byte CmdId { get; } = 0x14;

		public static byte SubcmdId { get; } = 0x09;

		/// <summary>
		/// Support depends on whether this index appears in the capabilities set given to the
		/// constructor; the value equals the subcommand id.
		/// </summary>
		public const int CapabilityBitIndex = 9;

		private readonly bool _isProgrammingLockRequired = true;

		private readonly IPiccoloCommandProcessor _commandProcessor;

		private readonly ICategorizedLogger _logger;

		public bool IsSupported { get; }


		public NfmiGetRssiTestResultsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			_logger = logger;

			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}


		public Task<INfmiGetRssiTestResultsV1Response> GetRssiTestResultsAsync()
		{
			// CreateCommand runs first, so an unsupported command throws before anything is logged
			// or sent.
			var command = CreateCommand();
			_logger?.Debug("Executing NfmiGetRssiTestResultsV1()");
			return _commandProcessor.ExecuteCommandAsync(command);
		}


		/// <summary>
		/// Handed to the command object as its decoder; it forwards to the static decoder with this
		/// instance's logger.
		/// </summary>
		private INfmiGetRssiTestResultsV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

		/// <summary>
		/// Static, so a reply can be decoded without a command instance; the logger is optional and
		/// only records the decoded result.
		/// </summary>
		public static INfmiGetRssiTestResultsV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
		{
			var response = new NfmiGetRssiTestResultsV1Response(responseFromAid, out remainingBytes);
			logger?.Debug($"Decoded {response}");
			return response;
		}

		public IPiccoloCommand<INfmiGetRssiTestResultsV1Response> CreateCommand()
		{
			if (!IsSupported)
				throw new PiccoloProtocolCommandException("Command not supported");

			_logger?.Debug("Creating NfmiGetRssiTestResultsV1()");
			return new ExtendedPacketizationPiccoloCommand<INfmiGetRssiTestResultsV1Response>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
		}
		public static IReadOnlyList<byte> ToBytes()
		{
			// The payload is the command id followed by the subcommand id, the same two values
			// FromBytes checks.
			return new List<byte> { 
				0x14, 
				0x09
			};
		}

		/// <summary>
		/// Both id bytes are read without a count check, so the segment must hold at least two
		/// bytes. Any bytes after them are returned.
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
	internal class NfmiGetRssiTestResultsV1Response : INfmiGetRssiTestResultsV1Response
	{
		private readonly ArraySegment<byte> _rawBytes;

		/// <remarks>Not Implemented: Dynamic length section</remarks>
		public NfmiGetRssiTestResultsV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			var tuple = FromBytes(rawBytes, out remainingBytes);

			// Example: a length byte of 8, eight payload bytes and three trailing bytes keep 9 of
			// the 12.
			_rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
			Length = tuple.length;
			ChainRssi = tuple.chainRssi;
			IdleRssi = tuple.idleRssi;
			ChainRssi.ThrowIfOutOfBounds(nameof(ChainRssi), 0u, 4294967295);
			IdleRssi.ThrowIfOutOfBounds(nameof(IdleRssi), 0u, 4294967295);
		}

		/// <summary>Length (bytes) of the rest of the returned information (8)</summary>
		public byte Length { get; }

		/// <summary>Chain RSSI, in dBm</summary>
		public uint ChainRssi { get; }

		/// <summary>Idle RSSI, in dBm. 0 if the radio is receiving at the time the command is executed.</summary>
		public uint IdleRssi { get; }

		public static IReadOnlyList<byte> ToBytes(uint chainRssi, uint idleRssi)
		{
			var rtnBytes = new List<byte>();
			// Two four-byte fields give a payload of 8, so the message is 9 bytes.
			var length = (byte)0x08;
			rtnBytes.Add(length);

			rtnBytes.AddRange(chainRssi.ToBigEndianBytes(4));

			rtnBytes.AddRange(idleRssi.ToBigEndianBytes(4));

			if (rtnBytes.Count < 1)
				rtnBytes.AddRange(new byte[1 - rtnBytes.Count]);
			return rtnBytes; // Fixed length section
		}

		public static (byte length, uint chainRssi, uint idleRssi) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Count < 1)
				throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for NfmiGetRssiTestResultsV1");

			var length = bytes.Array[bytes.Offset];

			// A length of 8 needs at least 9 bytes in the segment.
			if (bytes.Count < length + 1)
				throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for NfmiGetRssiTestResultsV1");
			// ChainRssi occupies bytes 1 to 4 and IdleRssi bytes 5 to 8. A segment too short for a
			// field leaves that field 0.
			var chainRssi = bytes.Count < 5 ? (uint)0 : ((IReadOnlyList<byte>)bytes).GetUInt32(1);

			var idleRssi = bytes.Count < 9 ? (uint)0 : ((IReadOnlyList<byte>)bytes).GetUInt32(5);

			// Bytes after the length byte and its payload are the remainder; with none left, the
			// shared empty array is returned.
			remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

			return (length, chainRssi, idleRssi);
		}

		public override string ToString()
		{
			var rtn = new StringBuilder("NfmiGetRssiTestResultsV1Response(");
			
			rtn.Append($"Length: {this.Length}");
			rtn.Append($", ChainRssi: {this.ChainRssi}");
			rtn.Append($", IdleRssi: {this.IdleRssi}");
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
