/*
 * Builds the request that writes a block of data into a file at a given offset on service 0x02.
 * The request expects no response payload. readActivePartition chooses the open mode byte: true
 * gives 0 and false gives 4, the same in the log messages, in ToBytes and when FromBytes decodes
 * it. CreateCommand validates the arguments and encodes them, and ProgramAsync sends the result
 * through the command processor. FromBytes reads the same layout back from a buffer.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	using PRINOZO.Common.Extensions.System;
	using PRINOZO.Common.Logging;
	using PRINOZO.FCP.Protocols.Piccolo.Commands;
	using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;

	internal class AfsProgramV1Command : IAfsProgramV1Command, IIsSupportedCommand
	{
		public static byte ServiceId { get; } = 0x02;
		public static byte CmdId { get; } = 0x38;

		/// <summary>
		/// IsSupported is true only when the capabilities set contains 34.
		/// </summary>
		public const int CapabilityBitIndex = 34;

		public bool IsSupported { get; }

		private readonly bool _isProgrammingLockRequired = false;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		private readonly ICategorizedLogger _logger;

		public AfsProgramV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			_logger = logger;
			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

		public Task ProgramAsync(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, IReadOnlyList<byte> data)
		{
			var command = CreateCommand(fileId, fileTypeId, readActivePartition, offset, data);
			// The mode is computed here only so it can be logged; ToBytes computes it again for
			// the wire.
			var mode = (AfsOpenModesV1)(readActivePartition ? 0 : 4);

			_logger?
				.Debug($"Executing AfsProgramV1(fileId: {fileId}, fileTypeId: FileTypeIds.{fileTypeId}, mode: AfsOpenModesV1.{mode}, offset: {offset}, data: {data.ToHexString(" ")})");

			return _commandProcessor.ExecuteCommandAsync(command);
		}

		public IPiccoloCommand<INullResponse> CreateCommand(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, IReadOnlyList<byte> data)
		{
			if (!IsSupported)
			{
				throw new PiccoloProtocolCommandException("Command not supported");
			}
			fileId.ThrowIfOutOfBounds(nameof(fileId), ushort.MinValue, ushort.MaxValue);
			// The offset is limited to 0x00FFFFFF because ToBytes writes it in three bytes, so
			// 0x01000000 throws. data must be non-null before it is logged or encoded.
			offset.ThrowIfOutOfBounds(nameof(offset), 0u, 0x00FFFFFFu);
			data.ThrowIfNull(nameof(data));

			var mode = (AfsOpenModesV1)(readActivePartition ? 0 : 4);

			_logger?
				.Debug($"Creating AfsProgramV1(fileId: {fileId}, fileTypeId: FileTypeIds.{fileTypeId}, mode: AfsOpenModesV1.{mode}, offset: {offset}, data: {data.ToHexString(" ")})");

			return new ExtendedPacketizationPiccoloCommandWithNullResponse(
				(PiccoloServiceType)ServiceId,
				ToBytes(fileId, fileTypeId, readActivePartition, offset, data),
				_isProgrammingLockRequired);
		}

		/// <summary>
		/// The layout is CmdId, fileId (2 bytes), file type (1), mode (1), offset (3), data length
		/// (3), then the data itself, for an 11-byte header. Writing 4 bytes gives length bytes 00
		/// 00 04 and a 15-byte request.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, IReadOnlyList<byte> data)
		{
			var ret = new List<byte>
			{
				CmdId
			};
			ret.AddRange(fileId.ToBigEndianBytes(2));
			ret.AddRange(((int)fileTypeId).ToBigEndianBytes(1));
			var mode = (AfsOpenModesV1)(readActivePartition ? 0 : 4);
			ret.AddRange(((int)mode).ToBigEndianBytes(1));
			ret.AddRange(((uint)offset).ToBigEndianBytes(3));
			var writeLength = (uint)data.Count;
			ret.AddRange(writeLength.ToBigEndianBytes(3));
			ret.AddRange(data);
			return ret;
		}

		public static (ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, uint writeLength, IReadOnlyList<byte> data) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Array[bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}
			var fileId = bytes.GetUInt16(1, true);
			var fileTypeId = (FileTypeIds)bytes.Array[bytes.Offset + 3];
			var mode = (AfsOpenModesV1)bytes.Array[bytes.Offset + 4];
			// Only a mode byte of 0 decodes as true; 4 or any other value gives false.
			var readActivePartition = (int)mode == 0;
			var offset = bytes.GetUInt24(5, true);
			var writeLength = bytes.GetUInt24(8, true);
			// Data starts at index 11 and is at most writeLength bytes long. For a 15-byte buffer
			// with writeLength 4, it is bytes 11 to 14.
			var data = bytes.Count < 11 ? Array.Empty<byte>() : bytes.Skip(11).Take((int)writeLength).ToArray();
			// Bytes after 11 + writeLength are left for the caller; in the 15-byte example nothing
			// remains.
			remainingBytes = bytes.Count > (writeLength + 11) ? bytes.Skip((int)writeLength + 11) : PiccoloProtocolExtensions.EmptyByteArray;
			return (fileId, fileTypeId, readActivePartition, offset, writeLength, data);
		}
	}
}
