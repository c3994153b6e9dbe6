/*
 * Builds, sends and parses the Piccolo memory-read command, which can be used only when the
 * device's capability set contains bit 17. ReadMemoryAsync checks its arguments through
 * CreateCommand. CreateCommand serializes them with ToBytes into a nine-byte frame, wraps the
 * frame for service 0x02 and attaches ResponseDecoder. The command processor then runs the command
 * and passes the reply to that decoder. FromBytes reverses ToBytes for a request frame, and the
 * static members encode or decode without an instance. Unlike the I2C and I3C reads, commands
 * built here require the programming lock.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalSysReadMemoryV1Command : IInternalSysReadMemoryV1Command
    {
        public const int CapabilityBitIndex = 17;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        /// <summary>
        /// Passed to each command CreateCommand builds, which marks this read as needing the
        /// programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;
        public InternalSysReadMemoryV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Computed once here, so CreateCommand keeps throwing for a device whose capability
            // set lacked bit 17.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// CreateCommand runs before any Task exists, so an unsupported command or a zero length
        /// throws from this call itself.
        /// </summary>
        public System.Threading.Tasks.Task<byte[]> ReadMemoryAsync(Generated.MemoryTargetIdsV1 spaceId, ushort length, uint address)
        {
            var command = this.CreateCommand(
                spaceId: spaceId,
                length: length,
                address: address);

            _logger?.Debug(
                $"Executing SysReadMemoryV1(spaceId: MemoryTargetIdsV1.{spaceId}, length: {length}, address: {address})");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        private byte[] ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static byte[] DecodeResponseFromAid(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes,
            ICategorizedLogger logger = null)
        {
            // The whole reply is the payload, with no length prefix or return code removed;
            // ToArray copies it out of the shared buffer.
            var data = responseFromAid.Skip(0).ToArray();
            
            logger?.Debug($"Decoded SysReadMemoryV1Response(data: {data.ToHexString(" ")})");
            // Every byte was taken as data, so nothing is left for a following decoder.
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            
            return data;
        }

        public IPiccoloCommand<byte[]> CreateCommand(MemoryTargetIdsV1 spaceId, ushort length, uint address)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            // The upper bound is the ushort maximum, so only a length of 0 fails here.
            length.ThrowIfOutOfBounds(nameof(length), min: 1, max: 65535);
            address.ThrowIfOutOfBounds(nameof(address), min: 0U, max: 4294967295U);
            _logger?.Debug(
                $"Creating SysReadMemoryV1(spaceId: MemoryTargetIdsV1.{spaceId}, length: {length}, address: {address})");

            return new ExtendedPacketizationPiccoloCommand<byte[]>(
                service: (PiccoloServiceType) ServiceId,
                commandBytes: ToBytes(
                    spaceId: spaceId,
                    length: length,
                    address: address),
                isProgrammingLockRequired: _isProgrammingLockRequired,
                responseDecodingFunc: ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(
            MemoryTargetIdsV1 spaceId,
            ushort length,
            uint address)
        {
            // The frame is nine bytes: cmd, subcmd, space id (1 byte), length (2 bytes,
            // big-endian) and address (4 bytes, big-endian). For example, length 256 and address
            // 0x1000 give 10 11 ss 01 00 00 00 10 00.
            var bytes = new List<byte> {CmdId, SubcmdId};

            bytes.AddRange(((int) spaceId).ToBigEndianBytes(1));
            bytes.AddRange(length.ToBigEndianBytes(2));
            bytes.AddRange(address.ToBigEndianBytes(4));
            
            return bytes;
        }

        public static (
            MemoryTargetIdsV1 spaceId,
            ushort length,
            uint address) FromBytes(
                ArraySegment<byte> bytes,
                out ArraySegment<byte> remainingBytes)
        {
            // The two header bytes are checked first, so a frame for another command throws
            // instead of being misread.
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

            var octet2 = (MemoryTargetIdsV1) bytes.Array[bytes.Offset + 2];
            // The length is read from frame positions 3–4 and the address from positions 5–8,
            // matching the order ToBytes writes them.
            var octet3and4 = bytes.GetUInt16(3, isBigEndian: true);
            var octet5and6and7and8 = bytes.GetUInt32(5, isBigEndian: true);
            
            // Bytes past the nine-byte frame go back to the caller; an input of exactly nine bytes
            // leaves an empty segment.
            remainingBytes = bytes.Count > 9
                ? bytes.Skip(9)
                : PiccoloProtocolExtensions.EmptyByteArray;
            
            return (
                spaceId: octet2,
                length: octet3and4,
                address: octet5and6and7and8);
        }

        /// <summary>
        /// Cast to PiccoloServiceType in CreateCommand; CmdId and SubcmdId open every frame, and
        /// FromBytes checks both.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x10;
        public static byte SubcmdId { get; } = 0x11;
    }
}
