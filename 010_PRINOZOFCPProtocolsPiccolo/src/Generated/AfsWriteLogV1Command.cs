/*
 * Builds, sends and parses the log write for service 0x02, command 0x31, which names a log file, a
 * record count, a record size and the record bytes. WriteLogAsync gets its command from
 * CreateCommand, logs it and passes it to the command processor. CreateCommand checks the
 * capability flag and arguments, then serializes with ToBytes. In every packet built here, the
 * file type byte is FileTypeIds.Log and the open-mode flags byte is zero. FromBytes checks the
 * command id and file type, decodes the two counts and treats every byte after the nine-byte
 * header as record data.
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
    internal class AfsWriteLogV1Command : IAfsWriteLogV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// IsSupported is true only when the capability set contains 26.
        /// </summary>
        public const int CapabilityBitIndex = 26;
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
        public static byte CmdId { get; } = 0x31;
        /// <summary>
        /// This field is never assigned, so it stays false and each command is created without the
        /// programming lock flag.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary> File type ID of the log file</summary>
        public static FileTypeIds FileTypeId { get; } = FileTypeIds.Log;
        public AfsWriteLogV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // The capability check happens once, at construction.
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task WriteLogAsync(LogFileIds fileId, ushort numRecords, ushort recordSize, IReadOnlyList<byte> data)
        {
            // The command is built first, so invalid input or a missing capability throws before
            // the execution message is logged.
            var command = this.CreateCommand(fileId, numRecords, recordSize, data);
            _logger?.Debug($"Executing AfsWriteLogV1(fileId: LogFileIds.{fileId}, numRecords: {numRecords}, recordSize: {recordSize}, data: {data.ToHexString(" ")})");

            
            return this._commandProcessor.ExecuteCommandAsync(command);
            
        }

        public IPiccoloCommand<INullResponse> CreateCommand(LogFileIds fileId, ushort numRecords, ushort recordSize, IReadOnlyList<byte> data)
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            
            // The bounds given span the whole ushort range, as do those for recordSize on the next
            // line.
            numRecords.ThrowIfOutOfBounds(nameof(numRecords), (ushort)0, (ushort)65535);
            recordSize.ThrowIfOutOfBounds(nameof(recordSize), (ushort)0, (ushort)65535);
            // Unlike the file write, no minimum or maximum data length is checked here, and an
            // empty list is accepted.
            data.ThrowIfNull(nameof(data));

            _logger?.Debug($"Creating AfsWriteLogV1(fileId: LogFileIds.{fileId}, numRecords: {numRecords}, recordSize: {recordSize}, data: {data.ToHexString(" ")})");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(fileId, numRecords, recordSize, data), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Creates the raw byte data that makes up the execution portion of a command data packet
        /// </summary>
        /// <returns>Byte data representing the Piccolo adapter command</returns>
        public static IReadOnlyList<byte> ToBytes(LogFileIds fileId, ushort numRecords, ushort recordSize, IReadOnlyList<byte> data)
            {
                // Layout: byte 0 is the command id 0x31, bytes 1–2 the file id, byte 3 the file
                // type, byte 4 the open-mode flags, bytes 5–6 the record count, bytes 7–8 the
                // record size, and the data follows. Four data bytes give a 13-byte result.
                var buffer = new List<byte>();
                // ========================= CmdId (Bitlength: 8 | BitOffset: 0) ========================= 
                        
                buffer.Add(0x31);
                // ========================= FileId (Bitlength: 16 | BitOffset: 8) ========================= 
                        
                buffer.AddRange(((int)fileId).ToBigEndianBytes( 2));
                // ========================= FileTypeId (Bitlength: 8 | BitOffset: 24) ========================= 
                        
                buffer.AddRange(((int)FileTypeIds.Log).ToBigEndianBytes( 1));
                // ========================= AfsOpenModeFlags (Bitlength: 8 | BitOffset: 32) ========================= 
                        
                buffer.Add(0x00);
                // ========================= NumRecords (Bitlength: 16 | BitOffset: 40) ========================= 
                        
                buffer.AddRange(numRecords.ToBigEndianBytes( 2));
                // ========================= RecordSize (Bitlength: 16 | BitOffset: 56) ========================= 
                        
                buffer.AddRange(recordSize.ToBigEndianBytes( 2));
                // No length field precedes the data, so its size is known only from where the
                // packet ends. Nothing here compares data.Count with numRecords times recordSize.
                buffer.AddRange(data);

                return buffer;
            }

        /// <summary>
        /// Expects the segment to start at the command id. Fields are read at fixed indexes 1
        /// through 8, so the header has to be present in full.
        /// </summary>
        public static (LogFileIds FileId, ushort NumRecords, ushort RecordSize, IReadOnlyList<byte> Data) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
            {
                // ========================= CmdId (Bitlength: 8 | BitOffset: 0) ========================= 
                var cmdIdBits = bytes.Array[bytes.Offset];
                if (cmdIdBits != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
                // ========================= FileId (Bitlength: 16 | BitOffset: 8) ========================= 
                
                var fileId = bytes.GetUInt16(1);
                // The cast does not check that the number is a defined LogFileIds member, so an
                // unknown id comes back as a plain numeric enum value.
                var fileIdTyped = (LogFileIds)fileId;
                // ========================= FileTypeId (Bitlength: 8 | BitOffset: 24) ========================= 
                var fileTypeIdBits = bytes.Array[bytes.Offset + 3];
                // Only log-type packets are accepted. Byte 4, the open-mode flags, is skipped and
                // never checked.
                if (fileTypeIdBits != (int)FileTypeIds.Log) throw new PiccoloProtocolCommandException("Unexpected fileTypeId value");
                // ========================= AfsOpenModeFlags (Bitlength: 8 | BitOffset: 32) ========================= 
                // ========================= NumRecords (Bitlength: 16 | BitOffset: 40) ========================= 
                
                var numRecords = bytes.GetUInt16(5);
                // ========================= RecordSize (Bitlength: 16 | BitOffset: 56) ========================= 
                
                var recordSize = bytes.GetUInt16(7);
                // ========================= RecordData (Bitlength: 8*((CalculatedRecordSize - 9)) | BitOffset: 72) ========================= 
                var record = bytes.Skip(9).ToArray();
                // Because record already holds everything from index 9 onward, the count never
                // exceeds 9 + record.Length, and remainingBytes always comes back as the empty
                // segment.
                remainingBytes = bytes.Count > 9 + record.Length ? bytes.Skip(9 + record.Length) : PiccoloProtocolExtensions.EmptyByteArray;


                // numRecords and recordSize are returned exactly as read, without comparison to
                // the record length.
                return (fileIdTyped, numRecords, recordSize, record);
            }

    }
}
