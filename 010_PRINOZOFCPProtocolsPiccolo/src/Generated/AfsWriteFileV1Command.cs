/*
 * Builds, sends and parses the offset-based file write for service 0x02, command 0x2D, which
 * carries a 24-bit data count, a 24-bit file position and 1 to 16777215 data bytes. WriteFileAsync
 * gets its command from CreateCommand, logs it and hands it to the command processor.
 * CreateCommand checks the capability flag and argument ranges, serializes the fields with ToBytes
 * and wraps them in a command with no response value. FromBytes reverses ToBytes and returns the
 * decoded fields along with whatever bytes follow the data.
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
    internal class AfsWriteFileV1Command : IAfsWriteFileV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// IsSupported is true only when the capability set given to the constructor contains 13.
        /// </summary>
        public const int CapabilityBitIndex = 13;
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
        public static byte CmdId { get; } = 0x2D;
        /// <summary>
        /// Set to true here, while the other write commands in this document leave theirs false; it
        /// is passed to every command CreateCommand builds.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public AfsWriteFileV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // The capability set is read once, so later changes to it do not change IsSupported.
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task WriteFileAsync(uint offset, IReadOnlyList<byte> data)
        {
            // The command is built before the execution message is logged, so an unsupported
            // command or a bad argument throws without logging that line.
            var command = this.CreateCommand(offset, data);
            _logger?.Debug($"Executing AfsWriteFileV1(offset: {offset}, data: {data.ToHexString(" ")})");

            
            return this._commandProcessor.ExecuteCommandAsync(command);
            
        }

        public IPiccoloCommand<INullResponse> CreateCommand(uint offset, IReadOnlyList<byte> data)
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            
            // 16777215 is 2^24 − 1, the largest value the three FilePosition bytes can hold.
            offset.ThrowIfOutOfBounds(nameof(offset), 0u, 16777215u);
            data.ThrowIfNull(nameof(data));
            // Both data length checks run before ToBytes. For example, an empty list or one with
            // 16777216 bytes throws ArgumentOutOfRangeException here.
            if (data.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(data), $"Invalid data length of '{data.Count}'. The buffer should have at least 1 byte(s) and at most 16777215 byte(s).");
            if (data.Count > 16777215)
                throw new ArgumentOutOfRangeException(nameof(data), $"Invalid data length of '{data.Count}'. The buffer should have at least 1 byte(s) and at most 16777215 byte(s).");

            // The data is logged in full as hex, so a large buffer produces a long debug line.
            _logger?.Debug($"Creating AfsWriteFileV1(offset: {offset}, data: {data.ToHexString(" ")})");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(offset, data), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Creates the raw byte data that makes up the execution portion of a command data packet
        /// </summary>
        /// <returns>Byte data representing the Piccolo adapter command</returns>
        public static IReadOnlyList<byte> ToBytes(uint offset, IReadOnlyList<byte> data)
            {
                // Layout: byte 0 is the command id, bytes 1–3 hold the data count, bytes 4–6 hold
                // the offset, and the data follows. Two data bytes give a 9-byte result.
                var buffer = new List<byte>();
                // ========================= CmdId (Bitlength: 8 | BitOffset: 0) ========================= 
                        
                buffer.Add(0x2D);
                // ========================= Length (Bitlength: 24 | BitOffset: 8) ========================= 
                var _data = (uint)data.Count;
                var length = _data;
                // The count is written in three bytes, which is why data is capped at 16777215
                // bytes.
                buffer.AddRange(length.ToBigEndianBytes( 3));

                // ========================= FilePosition (Bitlength: 24 | BitOffset: 32) ========================= 
                        
                buffer.AddRange(offset.ToBigEndianBytes( 3));
                // ========================= BufferType (Bitlength: 8*(Length + 0) | BitOffset: 56) ========================= 
                        
                if (data.Count < 1)
                    throw new ArgumentOutOfRangeException(nameof(data), $"Invalid data length of '{data.Count}'. The buffer should have at least 1 byte(s) and at most 16777215 byte(s).");
                // ToBytes is public and static, so it repeats the count checks for callers that
                // skip CreateCommand. On failure, the partly built buffer is simply dropped.
                if (data.Count > 16777215)
                    throw new ArgumentOutOfRangeException(nameof(data), $"Invalid data length of '{data.Count}'. The buffer should have at least 1 byte(s) and at most 16777215 byte(s).");
                buffer.AddRange(data);

                return buffer;
            }

        /// <summary>
        /// Expects the segment to start at the command id. With 10 bytes and a length field of 2,
        /// the data is taken from indexes 7 and 8, and the remaining segment holds index 9.
        /// </summary>
        public static (uint Length, uint FilePosition, IReadOnlyList<byte> Data) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
            {
                // ========================= CmdId (Bitlength: 8 | BitOffset: 0) ========================= 
                var cmdIdBits = bytes.Array[bytes.Offset];
                // Reads through bytes.Array at bytes.Offset, so the segment's position inside its
                // backing array is respected.
                if (cmdIdBits != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
                // ========================= Length (Bitlength: 24 | BitOffset: 8) ========================= 
                
                var length = PiccoloProtocolExtensions.GetUInt24(bytes, 1);
                // ========================= FilePosition (Bitlength: 24 | BitOffset: 32) ========================= 
                
                var filePosition = PiccoloProtocolExtensions.GetUInt24(bytes, 4);
                // ========================= BufferType (Bitlength: 8*(Length + 0) | BitOffset: 56) ========================= 
                var dataSize = bytes.Count < 4 + length ? Array.Empty<byte>() : bytes.Skip(7).Take((int)length).ToArray();
                // Throws when fewer than length data bytes were available, including the case
                // above where the data was replaced by an empty array.
                if (dataSize.Length < length)
                    throw new ArgumentOutOfRangeException("data", FormattableString.Invariant($"Bytes count is less than expected array length length."));
                // When nothing follows the data, the shared empty segment is returned instead of a
                // zero-length slice.
                remainingBytes = bytes.Count > dataSize.Length + 7 ? bytes.Skip(7 + dataSize.Length) : PiccoloProtocolExtensions.EmptyByteArray;


                return (length, filePosition, dataSize);
            }

    }
}
