/*
 * Builds, sends and parses the general file write for service 0x02, command 0x26, which carries a
 * file id, a file type, an open mode, a 24-bit offset, a 24-bit data length and the data.
 * WriteAsync gets its command from CreateCommand, logs it and hands it to the command processor.
 * CreateCommand checks the capability flag and arguments, then serializes with ToBytes. The
 * readActivePartition flag travels as an open-mode byte: true selects AfsOpenModesV1.None and
 * false selects AfsOpenModesV1.WriteInactive. FromBytes decodes that byte back into the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsWriteV1Command : IAfsWriteV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// IsSupported is true only when the capability set contains 6.
        /// </summary>
        public const int CapabilityBitIndex = 6;
        /// <summary>
        /// Gets whether or not this command is supported by the connected Piccolo
        /// </summary>
        public bool IsSupported { get; }
        /// <summary>
        /// Gets the serviceId of the command
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        /// <summary>
        /// Gets the cmdId of the command
        /// </summary>
        public static byte CmdId { get; } = 0x26;
        /// <summary>
        /// This field is never assigned, so it stays false for every command built here.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public AfsWriteV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// The mode computed below is only for the log line. The same mapping is repeated in
        /// CreateCommand and ToBytes, and all three copies must stay identical for the log to
        /// describe the packet actually sent.
        /// </summary>
        public Task WriteAsync(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, IReadOnlyList<byte> data)
        {
            // Building first means a missing capability or a bad argument throws before anything
            // is logged.
            var command = this.CreateCommand(fileId, fileTypeId, readActivePartition, offset, data);
            var mode = readActivePartition ? AfsOpenModesV1.None : AfsOpenModesV1.WriteInactive;
            _logger?.Debug($"Executing AfsWriteV1(fileId: {fileId}, fileTypeId: FileTypeIds.{fileTypeId}, mode: AfsOpenModesV1.{mode}, offset: {offset}, data: {data.ToHexString(" ")})");

            
            return this._commandProcessor.ExecuteCommandAsync(command);
            
        }

        public IPiccoloCommand<INullResponse> CreateCommand(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, IReadOnlyList<byte> data)
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            
            // The bounds given span the whole ushort range.
            fileId.ThrowIfOutOfBounds(nameof(fileId), (ushort)0, (ushort)65535);
            // 16777215 is 2^24 − 1, the largest value the three FileOffset bytes can hold.
            offset.ThrowIfOutOfBounds(nameof(offset), 0u, 16777215u);
            // Data has no length bounds here. An empty list yields a packet whose length field is
            // zero and which ends after the eleven header bytes.
            data.ThrowIfNull(nameof(data));
            var mode = readActivePartition ? AfsOpenModesV1.None : AfsOpenModesV1.WriteInactive;

            _logger?.Debug($"Creating AfsWriteV1(fileId: {fileId}, fileTypeId: FileTypeIds.{fileTypeId}, mode: AfsOpenModesV1.{mode}, offset: {offset}, data: {data.ToHexString(" ")})");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(fileId, fileTypeId, readActivePartition, offset, data), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Creates the raw byte data that makes up the execution portion of a command data packet
        /// </summary>
        /// <returns>Byte data representing the Piccolo adapter command</returns>
        public static IReadOnlyList<byte> ToBytes(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, IReadOnlyList<byte> data)
            {
                // Layout: byte 0 is the command id 0x26, bytes 1–2 the file id, byte 3 the file
                // type, byte 4 the open mode, bytes 5–7 the offset, bytes 8–10 the data length,
                // and the data follows. Three data bytes give a 14-byte result.
                var buffer = new List<byte>();
                // ========================= CmdId (Bitlength: 8 | BitOffset: 0) ========================= 
                        
                buffer.Add(0x26);
                // ========================= FileId (Bitlength: 16 | BitOffset: 8) ========================= 
                        
                buffer.AddRange(fileId.ToBigEndianBytes( 2));
                // ========================= FileTypeId (Bitlength: 8 | BitOffset: 24) ========================= 
                        
                buffer.AddRange(((int)fileTypeId).ToBigEndianBytes( 1));
                // ========================= AfsOpenMode (Bitlength: 8 | BitOffset: 32) ========================= 
                var mode = readActivePartition ? AfsOpenModesV1.None : AfsOpenModesV1.WriteInactive;
                        
                // The packet carries the derived open mode, not the boolean. For example, passing
                // false writes the WriteInactive value into this byte.
                buffer.AddRange(((int)mode).ToBigEndianBytes( 1));
                // ========================= FileOffset (Bitlength: 24 | BitOffset: 40) ========================= 
                        
                buffer.AddRange(offset.ToBigEndianBytes( 3));
                // ========================= Length (Bitlength: 24 | BitOffset: 64) ========================= 
                var _data = (uint)data.Count;
                var length = _data;
                // The length field precedes the data, so FromBytes can read it at index 8 and take
                // that many bytes from index 11.
                buffer.AddRange(length.ToBigEndianBytes( 3));
                // ========================= Data (Bitlength: 8*(Length) | BitOffset: 88) ========================= 
                        
                buffer.AddRange(data);

                return buffer;
            }

        /// <summary>
        /// Expects the segment to start at the command id. With 16 bytes and a length field of 3,
        /// the data is taken from indexes 11 to 13, and the remaining segment holds indexes 14 and
        /// 15.
        /// </summary>
        public static (ushort FileId, FileTypeIds FileTypeId, bool ReadActivePartition, uint Offset, uint Length, IReadOnlyList<byte> Data) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
            {
                // ========================= CmdId (Bitlength: 8 | BitOffset: 0) ========================= 
                var cmdIdBits = bytes.Array[bytes.Offset];
                // Reads through bytes.Array at bytes.Offset, so the segment's position inside its
                // backing array is respected.
                if (cmdIdBits != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
                // ========================= FileId (Bitlength: 16 | BitOffset: 8) ========================= 
                
                var fileId = bytes.GetUInt16(1);
                // ========================= FileTypeId (Bitlength: 8 | BitOffset: 24) ========================= 
                
                var fileTypeId = (FileTypeIds)bytes.Array[bytes.Offset + 3];
                // ========================= AfsOpenMode (Bitlength: 8 | BitOffset: 32) ========================= 
                
                var mode = (AfsOpenModesV1)bytes.Array[bytes.Offset + 4];
                // Only the None mode decodes as true; every other mode byte decodes as false.
                var readActivePartition = mode == AfsOpenModesV1.None;
                // ========================= FileOffset (Bitlength: 24 | BitOffset: 40) ========================= 
                
                var offset = PiccoloProtocolExtensions.GetUInt24(bytes, 5);
                // ========================= Length (Bitlength: 24 | BitOffset: 64) ========================= 
                
                var length = PiccoloProtocolExtensions.GetUInt24(bytes, 8);
                // ========================= Data (Bitlength: 8*(Length) | BitOffset: 88) ========================= 
                var actualDataBytes = bytes.Count < 11 ? Array.Empty<byte>() : bytes.Skip(11).Take((int)length).ToArray();
                // The remaining segment starts right after the declared data. If nothing follows,
                // or fewer than length bytes were present, the shared empty segment is returned.
                remainingBytes = bytes.Count > length + 11 ? bytes.Skip(11 + (int)length) : PiccoloProtocolExtensions.EmptyByteArray;


                // Length is the header value, not Data.Count. With a header length of 5 and only 2
                // bytes after index 10, Data holds 2 bytes while Length is 5.
                return (fileId, fileTypeId, readActivePartition, offset, length, actualDataBytes);
            }

    }
}
