/*
 * Builds, sends and decodes the AFS get-attributes request for one file on service 2. It is usable
 * only when the capability set given to the constructor contains bit 5; otherwise CreateCommand,
 * and so GetAttributesAsync, throws. GetAttributesAsync builds the command and hands it to the
 * command processor. The command carries ResponseDecoder as its reply decoder, which yields an
 * AfsGetAttributesV1Response. ToBytes and FromBytes are the inverse encodings of the five-byte
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
	internal class AfsGetAttributesV1Command : IAfsGetAttributesV1Command, IIsSupportedCommand {
		public static byte ServiceId { get; } = 2;
		public static byte CmdId { get; } = 0x25;
		public const Int32 CapabilityBitIndex = 5;

		private readonly Boolean _isProgrammingLockRequired;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		private readonly ICategorizedLogger _logger;
		public Boolean IsSupported { get; }

		public AfsGetAttributesV1Command(
			IPiccoloCommandProcessor commandProcessor,
			ISet<Int32> capabilities,
			ICategorizedLogger logger) {

			_commandProcessor = commandProcessor;
			_logger = logger;
			// Support is read from the set once here, so a later change to the capability set is
			// not seen.
			this.IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

		public Task<IAfsGetAttributesV1Response> GetAttributesAsync(
			UInt16 fileId,
			FileTypeIds fileTypeId,
			Boolean readActivePartition) {

			var command = CreateCommand(fileId, fileTypeId, readActivePartition);

			var mode = readActivePartition ? AfsOpenModesV1.Read : AfsOpenModesV1.ReadInactive;
			_logger?.Debug($"Executing AfsGetAttributesV1(fileId: {fileId}, fileTypeId: FileTypeIds.{fileTypeId}, mode: AfsOpenModesV1.{mode})");

			return _commandProcessor.ExecuteCommandAsync<IAfsGetAttributesV1Response>(command);
		}

		/// <summary>
		/// Instance wrapper so the command carries the constructor's logger into the static
		/// decoder.
		/// </summary>
		private IAfsGetAttributesV1Response ResponseDecoder(
			ArraySegment<Byte> responseFromAid,
			out ArraySegment<Byte> remainingBytes) {

			return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
		}

		public static IAfsGetAttributesV1Response DecodeResponseFromAid(
			ArraySegment<Byte> responseFromAid,
			out ArraySegment<Byte> remainingBytes,
			ICategorizedLogger logger = null) {
			// The response constructor validates the reply and reports any bytes past it through
			// remainingBytes.
			var response = new AfsGetAttributesV1Response(responseFromAid, out remainingBytes);
			logger?.Debug($"Decoded {response}");
			return response;
		}

		public IPiccoloCommand<IAfsGetAttributesV1Response> CreateCommand(
			UInt16 fileId,
			FileTypeIds fileTypeId,
			Boolean readActivePartition) {

			if (!IsSupported) {
				throw new PiccoloProtocolCommandException("Command not supported");
			}

			PiccoloProtocolExtensions.ThrowIfOutOfBounds(fileId, nameof(fileId), UInt16.MinValue, UInt16.MaxValue);
			var mode = readActivePartition ? AfsOpenModesV1.Read : AfsOpenModesV1.ReadInactive;
			_logger?.Debug($"Creating AfsGetAttributesV1(fileId: {fileId}, fileTypeId: FileTypeIds.{fileTypeId}, mode: AfsOpenModesV1.{mode})");

			return new ExtendedPacketizationPiccoloCommand<IAfsGetAttributesV1Response>(
				(PiccoloServiceType)ServiceId,
				ToBytes(fileId, fileTypeId, readActivePartition),
				_isProgrammingLockRequired,
				ResponseDecoder
			);
		}

		public static IReadOnlyList<byte> ToBytes(
			UInt16 fileId,
			FileTypeIds fileTypeId,
			Boolean readActivePartition) {

			// Request layout, five bytes: CmdId 0x25, file id high then low byte, file type, open
			// mode. For file id 0x0102 reading the active partition, this gives 25 01 02, the type
			// byte, then the AfsOpenModesV1.Read value.
			var bytes = new List<byte> { CmdId };
			bytes.AddRange(fileId.ToBigEndianBytes(2));
			bytes.AddRange(((Int32)fileTypeId).ToBigEndianBytes(1));
			// The boolean picks between only two modes: Read for the active partition,
			// ReadInactive otherwise.
			var mode = readActivePartition ? AfsOpenModesV1.Read : AfsOpenModesV1.ReadInactive;
			bytes.AddRange(((Int32)mode).ToBigEndianBytes(1));

			return bytes;
		}

		public static (
			UInt16 fileId, FileTypeIds fileTypeId,
			Boolean readActivePartition
		) FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes) {
			if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			var fileId = bytes.GetUInt16(1, true);
			FileTypeIds fileTypeId = (FileTypeIds)bytes.Array[bytes.Offset+3];
			var mode = (AfsOpenModesV1)bytes.Array[bytes.Offset + 4];
			// Any mode byte other than Read, not just ReadInactive, decodes as false.
			var readActivePartition = mode == AfsOpenModesV1.Read;

			// Everything after the fixed five bytes is returned unparsed.
			remainingBytes = bytes.Count > 5
				? bytes.Skip(5)
				: PiccoloProtocolExtensions.EmptyByteArray;
			return (
				fileId, fileTypeId,
				readActivePartition
			);
		}
	}
}
