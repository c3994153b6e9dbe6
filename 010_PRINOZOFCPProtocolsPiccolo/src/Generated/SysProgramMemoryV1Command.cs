/*
 * Writes a block of data to a chosen memory space at a given address, and parses such requests
 * back from bytes. Support depends on capability bit 71. This class initialises
 * _isProgrammingLockRequired to true, so every command it builds carries the programming-lock
 * flag. ProgramMemoryAsync goes through CreateCommand, which checks support and that data is not
 * null; ToBytes then lays out a 9-byte header followed by the data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [SuppressMessage("ReSharper", "ArrangeObjectCreationWhenTypeEvident")]
    internal class SysProgramMemoryV1Command : ISysProgramMemoryV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 71;

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired = true;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public SysProgramMemoryV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// data is logged as hex only after CreateCommand has already rejected a null list.
        /// </summary>
        public Task ProgramMemoryAsync(MemoryTargetIdsV1 spaceId, uint address, IReadOnlyList<byte> data)
        {
            var command = this.CreateCommand(spaceId, address, data);
            _logger?.Debug(
                $"Executing SysProgramMemoryV1(spaceId: {nameof(MemoryTargetIdsV1)}.{spaceId}, address: {address}, data: {data.ToHexString()})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(MemoryTargetIdsV1 spaceId, uint address, IReadOnlyList<byte> data)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            // The bounds cover the whole uint range, so no address is rejected.
            address.ThrowIfOutOfBounds(nameof(address), 0x00000 /*no explicit min*/, 0xFFFFFFFF/*no explicit max*/);
            // This check must come before the log line and ToBytes, because both read data.
            data.ThrowIfNull(nameof(data));
            _logger?.Debug(
                $"Creating SysProgramMemoryV1(spaceId: {nameof(MemoryTargetIdsV1)}.{spaceId}, address: {address}, data: {data.ToHexString()})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId,
                ToBytes(spaceId, address, data), _isProgrammingLockRequired);
        }

        /// <summary>
        /// The header is the command, the subcommand, one byte of spaceId, data.Count as two bytes,
        /// and the address as four bytes, followed by the data itself; two data bytes give an
        /// 11-byte payload. The cast to ushort keeps only the low 16 bits of data.Count.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(MemoryTargetIdsV1 spaceId, uint address, IReadOnlyList<byte> data)
        {
            var bytes = new List<byte>
            {
                CmdId,
                SubcmdId
            };
            bytes.AddRange(((int)spaceId).ToBigEndianBytes(1));
            var length = (ushort)data.Count;
            bytes.AddRange(length.ToBigEndianBytes(2));
            bytes.AddRange(address.ToBigEndianBytes(4));
            bytes.AddRange(data);
            return bytes;
        }

        /// <summary>
        /// Reads the header at fixed offsets: spaceId at 2, length at 3 and 4, address at 5 to 8,
        /// and data from offset 9.
        /// </summary>
        public static (MemoryTargetIdsV1 spaceId, ushort length, uint address, IReadOnlyList<byte> data) FromBytes(
            ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var spaceId = (MemoryTargetIdsV1)bytes.Array[bytes.Offset + 2];
            var length = bytes.GetUInt16(3);
            var address = bytes.GetUInt32(5);
            // Either branch ends in the throw below unless at least length bytes follow the 9-byte
            // header; a length of 0 yields an empty array and passes.
            var data = bytes.Count < 5 + length ? new byte[0] : bytes.Skip(9).Take(length).ToArray();
            if (data.Length < length)
                throw new ArgumentOutOfRangeException(nameof(data), $"Bytes count is less than expected array length length.");

            // The remaining bytes start after the header and exactly length data bytes.
            remainingBytes = bytes.Count > (9 + data.Length) ? bytes.Skip(9 + data.Length) : PiccoloProtocolExtensions.EmptyByteArray;
            return (spaceId, length, address, data);
        }

        public static byte ServiceId { get; } = 0x02;

        public static byte CmdId { get; } = 0x10;

        public static byte SubcmdId { get; } = 0x2B;
    }
}
