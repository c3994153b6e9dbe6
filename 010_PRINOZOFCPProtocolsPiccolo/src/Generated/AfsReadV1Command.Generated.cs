/*
 * Builds, encodes and decodes the AFS read request, sent as an extended-packetization command on
 * service 0x02. The request is an 11-byte big-endian body: command id, 2-byte file id, file type,
 * open mode, 3-byte offset and 3-byte length. ReadAsync creates the command and passes it to the
 * command processor, and the command carries ResponseDecoder, which reads a 3-byte length prefix
 * and then that many data bytes. FromBytes reverses ToBytes, and a command can only be created
 * when capability bit 7 is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadV1Command : IAfsReadV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Index looked up in the capability set at construction to decide IsSupported.
        /// </summary>
        public const Int32 CapabilityBitIndex = 7;
        public static Byte ServiceId => 0x02;
        public static Byte CmdId { get; } = 0x27;
        /// <inheritdoc />
        public Boolean IsSupported { get; }

        private readonly Boolean _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public AfsReadV1Command(IPiccoloCommandProcessor commandProcessor, ISet<Int32> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            // IsSupported is fixed here, and CreateCommand throws while it is false.
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        public Task<Byte[]> ReadAsync(UInt16 fileId, FileTypeIds fileTypeId, Boolean readActivePartition, UInt32 offset, UInt32 length)
        {
            var command = this.CreateCommand(fileId, fileTypeId, readActivePartition, offset, length);
            // The mode is derived here only for the log line; CreateCommand derives it again for
            // encoding.
            var mode = readActivePartition ? AfsOpenModesV1.None : AfsOpenModesV1.ReadInactive;
            this._logger?.Debug($"Executing AfsReadV1(fileId: {fileId}, fileTypeId: FileTypeIds.{fileTypeId}, mode: AfsOpenModesV1.{mode}, offset: {offset}, length: {length})");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Instance form handed to the command, so that decoding logs through this command's
        /// logger.
        /// </summary>
        private Byte[] ResponseDecoder(ArraySegment<Byte> responseFromAid, out ArraySegment<Byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, this._logger);
        }

        /// <summary>
        /// Reads a big-endian 3-byte length, then that many data bytes, and returns whatever
        /// follows them as remainingBytes. For example, 00 00 02 AA BB CC yields data AA BB and
        /// remainingBytes CC, while 00 00 05 AA throws because fewer than 8 bytes are present.
        /// </summary>
        public static Byte[] DecodeResponseFromAid(ArraySegment<Byte> responseFromAid, out ArraySegment<Byte> remainingBytes, ICategorizedLogger logger = null)
        {
            if (responseFromAid.Count < 3) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data in response to AfsReadV1");
            if (responseFromAid.Count < 3) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"Data contains less than the minimum number of bytes for AfsReadV1");
            var length = responseFromAid.GetUInt24(0, true);
            // The response must hold the 3-byte length prefix plus length bytes of data.
            if (length < 0 || responseFromAid.Count < (length + 3)) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data for AfsReadV1");

            var data = responseFromAid.Count < (3 + length) ? Array.Empty<Byte>() : responseFromAid.Skip(3).Take((Int32)length).ToArray();
            logger?.Debug($"Decoded AfsReadV1Response(data: {data.ToHexString(" ")})");
            // When nothing follows the data, the shared empty array is returned instead of an
            // empty slice.
            remainingBytes = responseFromAid.Count > Math.Max(3, length + 3) ? responseFromAid.Skip(Math.Max(3, (Int32)length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return data;
        }

        /// <summary>
        /// Throws when the command is unsupported. It also limits offset and length to 0..0xFFFFFF
        /// because ToBytes writes each in 3 bytes, so an offset of 0x1000000 is rejected.
        /// </summary>
        public IPiccoloCommand<Byte[]> CreateCommand(UInt16 fileId, FileTypeIds fileTypeId, Boolean readActivePartition, UInt32 offset, UInt32 length)
        {
            if (!this.IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            fileId.ThrowIfOutOfBounds(nameof(fileId), (UInt16)0, UInt16.MaxValue);
            offset.ThrowIfOutOfBounds(nameof(offset), 0U, 0xFFFFFFU);
            length.ThrowIfOutOfBounds(nameof(length), 0U, 0xFFFFFFU);
            var mode = readActivePartition ? AfsOpenModesV1.None : AfsOpenModesV1.ReadInactive;
            this._logger?.Debug($"Creating AfsReadV1(fileId: {fileId}, fileTypeId: FileTypeIds.{fileTypeId}, mode: AfsOpenModesV1.{mode}, offset: {offset}, length: {length})");
            return new ExtendedPacketizationPiccoloCommand<Byte[]>((PiccoloServiceType)AfsReadV1Command.ServiceId, AfsReadV1Command.ToBytes(fileId, fileTypeId, readActivePartition, offset, length), this._isProgrammingLockRequired, this.ResponseDecoder);
        }

        /// <summary>
        /// For example, fileId 5 on the active partition with offset 0x000100 and length 0x000040
        /// gives 27 00 05, the file type byte, the None mode byte, 00 01 00 and 00 00 40.
        /// </summary>
        public static IReadOnlyList<Byte> ToBytes(UInt16 fileId, FileTypeIds fileTypeId, Boolean readActivePartition, UInt32 offset, UInt32 length)
        {
            var bytes = new List<byte> { AfsReadV1Command.CmdId };
            
            bytes.AddRange(fileId.ToBigEndianBytes(2));
            bytes.AddRange(((Int32)fileTypeId).ToBigEndianBytes(1));
            var mode = readActivePartition ? AfsOpenModesV1.None : AfsOpenModesV1.ReadInactive;
            // The active partition maps to mode None and the inactive one to ReadInactive.
            bytes.AddRange(((Int32)mode).ToBigEndianBytes(1));
            bytes.AddRange(offset.ToBigEndianBytes(3));
            bytes.AddRange(length.ToBigEndianBytes(3));
            return bytes;
        }

        public static (UInt16 fileId, FileTypeIds fileTypeId, Boolean readActivePartition, UInt32 offset, UInt32 length) FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != AfsReadV1Command.CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            
            UInt16 fileId = bytes.GetUInt16(1, true);
            
            FileTypeIds fileTypeId = (FileTypeIds)bytes.Array[bytes.Offset + 3];
            
            AfsOpenModesV1 mode = (AfsOpenModesV1)bytes.Array[bytes.Offset + 4];
            
            // A mode counts as active only if it equals None; any other mode decodes as false.
            Boolean readActivePartition = mode == AfsOpenModesV1.None;
            
            UInt32 offset = bytes.GetUInt24(5, true);
            
            UInt32 length = bytes.GetUInt24(8, true);
            
            // Bytes past the fixed 11-byte body are returned for further decoding.
            remainingBytes = bytes.Count > 11 ? bytes.Skip(11) : PiccoloProtocolExtensions.EmptyByteArray;
            return (fileId, fileTypeId, readActivePartition, offset, length);
        }
    }
}
