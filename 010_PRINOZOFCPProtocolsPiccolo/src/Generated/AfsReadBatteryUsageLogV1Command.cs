/*
 * Builds the request that reads records from the battery usage log file on service 0x02, and
 * decodes the reply. The file id and file type are fixed static values written into every request.
 * CreateCommand checks the capability and encodes the starting index and record count.
 * ReadBatteryUsageLogAsync sends the command through the processor. The processor's reply goes to
 * DecodeResponseFromAid, which builds an AfsReadBatteryUsageLogV1BaseResponse. FromBytes parses a
 * request buffer back into its index and count.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	using PRINOZO.Common.Extensions.System;
	using PRINOZO.Common.Logging;
	using PRINOZO.FCP.Protocols.Piccolo.Commands;
	using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	public class AfsReadBatteryUsageLogV1Command : IAfsReadBatteryUsageLogV1Command, IIsSupportedCommand
	{
		public static byte ServiceId { get; } = 0x02;
		public static byte CmdId { get; } = 0x32;

		public static LogFileIds FileId { get; } = LogFileIds.BatteryUsage;
		public static FileTypeIds FileTypeId { get; } = FileTypeIds.Log;

		/// <summary>
		/// IsSupported is true only when the capabilities set contains 24.
		/// </summary>
		public const int CapabilityBitIndex = 24;

		public bool IsSupported { get; }

		private readonly bool _isProgrammingLockRequired = false;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		private readonly ICategorizedLogger _logger;

		public AfsReadBatteryUsageLogV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			_logger = logger;
			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

		/// <summary>
		/// CreateCommand runs first, so an unsupported command throws before logging or sending.
		/// </summary>
		public Task<IAfsReadBatteryUsageLogV1BaseResponse> ReadBatteryUsageLogAsync(short index, ushort numRecords)
		{
			var command = CreateCommand(index, numRecords);

			_logger?
				.Debug($"Executing AfsReadBatteryUsageLogV1(index: {index}, numRecords: {numRecords})");

			return _commandProcessor.ExecuteCommandAsync(command);
		}

		private IAfsReadBatteryUsageLogV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
		{
			return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
		}

		/// <summary>
		/// The raw reply is logged at Info level before parsing. Any
		/// PiccoloProtocolCommandException thrown by the response constructor passes up to the
		/// caller unchanged.
		/// </summary>
		public static IAfsReadBatteryUsageLogV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
		{
			logger?
				.Info($"AfsReadBatteryUsageLogV1 response bytes: {responseFromAid.ToHexString(" ")}");

			remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
			// The constructor parses the reply and sets remainingBytes to whatever follows the
			// records.
			var response = new AfsReadBatteryUsageLogV1BaseResponse(responseFromAid, out remainingBytes);

			logger?
				.Debug($"Decoded {response}");

			return response;
		}

		/// <summary>
		/// The response is decoded later by ResponseDecoder, which passes this instance's logger
		/// along.
		/// </summary>
		public IPiccoloCommand<IAfsReadBatteryUsageLogV1BaseResponse> CreateCommand(short index, ushort numRecords)
		{
			if (!IsSupported)
			{
				throw new PiccoloProtocolCommandException("Command not supported");
			}
			index.ThrowIfOutOfBounds(nameof(index), short.MinValue, short.MaxValue);
			numRecords.ThrowIfOutOfBounds(nameof(numRecords), ushort.MinValue, ushort.MaxValue);

			_logger?
				.Debug($"Creating AfsReadBatteryUsageLogV1(index: {index}, numRecords: {numRecords})");

			return new ExtendedPacketizationPiccoloCommand<IAfsReadBatteryUsageLogV1BaseResponse>(
				(PiccoloServiceType)ServiceId,
				ToBytes(index, numRecords),
				_isProgrammingLockRequired,
				ResponseDecoder);
		}

		/// <summary>
		/// The layout is CmdId 0x32, file id (2 bytes), file type (1), a zero byte, index (2),
		/// numRecords (2), for 9 bytes in all. Asking for 16 records ends the request with 00 10.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(short index, ushort numRecords)
		{
			var ret = new List<byte>
			{
				CmdId
			};
			ret.AddRange(((int)FileId).ToBigEndianBytes(2));
			ret.AddRange(((int)FileTypeId).ToBigEndianBytes(1));
			ret.Add((byte)0x00);
			ret.AddRange(index.ToBigEndianBytes(2));
			ret.AddRange(numRecords.ToBigEndianBytes(2));
			return ret;
		}

		/// <summary>
		/// The command id, file id and file type must match the fixed values, or the method throws.
		/// The zero byte at index 4 is not checked.
		/// </summary>
		public static (short index, ushort numRecords) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Array[bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}
			if (bytes.GetUInt16(1, true) != (ushort)FileId)
			{
				throw new PiccoloProtocolCommandException("Unexpected fileId value");
			}
			if (bytes.Array[bytes.Offset + 3] != (byte)FileTypeId)
			{
				throw new PiccoloProtocolCommandException("Unexpected fileTypeId value");
			}
			// The index is read as a signed value from bytes 5 and 6, and the count from bytes 7
			// and 8.
			var index = bytes.GetShort(5, true);
			var numRecords = bytes.GetUInt16(7, true);
			// Anything after the 9 request bytes is handed back as remainingBytes.
			remainingBytes = bytes.Count > 9 ? bytes.Skip(9) : PiccoloProtocolExtensions.EmptyByteArray;
			return (index, numRecords);
		}
	}
}
