/*
 * Builds and decodes the request that erases a range of non-volatile memory in a chosen memory
 * space. EraseMemoryAsync goes through CreateCommand, which checks the capability flag and the
 * bounds and serializes the arguments with ToBytes. The payload is wrapped in a command with no
 * response payload that requires the programming lock, and the command processor then runs it.
 * FromBytes reads back the 11-byte layout ToBytes writes, so the two must stay in step.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using IReadOnlyList = System.Collections.Generic.IReadOnlyList<byte>;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Logging;
using ExtendedPacketizationPiccoloCommandWithNullResponse = PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommandWithNullResponse;

#pragma warning disable CS1591

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>Erases Non Volatile Memory</summary> 
    /// <remarks><para> On Piccolo. Supported on FW version 2.06 and greater</para></remarks>
    internal class InternalSysEraseMemoryV1Command : IInternalSysEraseMemoryV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 21;
        
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger       _logger;
        
        public bool IsSupported { get; }
        
        /// <summary>
        /// Every erase command carries the programming lock flag.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;
        
        public static byte  ServiceId { get; } = 2;
        public static byte  CmdId     { get; } = 16;
        public static byte  SubcmdId  { get; } = CapabilityBitIndex;
        
        public InternalSysEraseMemoryV1Command(IPiccoloCommandProcessor   commandProcessor,
                                               ISet<int>                  capabilities,
                                               ICategorizedLogger         logger)
        {
            _commandProcessor = commandProcessor;
            _logger           = logger;
            
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        
        public Task EraseMemoryAsync(EraseMemoryTargetIdsV1  spaceId,
                                     uint                    length,
                                     uint                    address)
        {
            // The command is created first, so a failed check throws before the execution log line
            // is written and before the processor is called.
            var command = CreateCommand(spaceId, length, address);
            
            _logger?.Debug($"Executing SysEraseMemoryV1(spaceId: EraseMemoryTargetIdsV1.{spaceId}, length: {length}, address: {address})");
            
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        public IPiccoloCommand<INullResponse> CreateCommand(EraseMemoryTargetIdsV1  spaceId,
                                                            uint                    length,
                                                            uint                    address)
        {
            // The capability check comes before the bounds checks, so an unsupported device
            // reports that first.
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            
            // Both bounds span the whole uint range, zero included, so a zero length is accepted
            // here, whereas the copy command's lower bound of 1 excludes it.
            length.ThrowIfOutOfBounds(nameof(length), (uint)0, (uint)4294967295);
            address.ThrowIfOutOfBounds(nameof(address), (uint)0, (uint)4294967295);

            _logger?.Debug($"Creating SysEraseMemoryV1(spaceId: EraseMemoryTargetIdsV1.{spaceId}, length: {length}, address: {address})");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType) ServiceId,
                                                                           ToBytes(spaceId, length, address),
                                                                           _isProgrammingLockRequired);
        }
        
        public static IReadOnlyList ToBytes(EraseMemoryTargetIdsV1  spaceId,
                                            uint                    length,
                                            uint                    address)
        {
            // Layout: command byte 16, subcommand byte 21, one byte for the memory space, then
            // length and address as four big-endian bytes each.
            var payload = new List<byte>()
            {
                CmdId,                     // CmdId Value override
                CapabilityBitIndex         // SubcmdId Value override
            };
            payload.AddRange(((int)spaceId)        .ToBigEndianBytes(1));
            // For example, length 4096 at address 0x10000 adds 00 00 10 00 then 00 01 00 00,
            // making 11 bytes in all.
            payload.AddRange(length                .ToBigEndianBytes(4));
            payload.AddRange(address               .ToBigEndianBytes(4));
            return payload;
        }
        
        public static (EraseMemoryTargetIdsV1 spaceId, uint length, uint address) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] != CmdId)    throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // The space byte is cast directly to the enum, so a byte with no named member passes
            // through as its numeric value.
            var spaceId = (EraseMemoryTargetIdsV1)bytes.Array[bytes.Offset + 2];
            // Length sits at offset 3 and address at offset 7, after the single space byte.
            var length = bytes.GetUInt32(3, true);
            var address = bytes.GetUInt32(7, true);
            // Bytes past the 11 of this frame are returned as remaining bytes.
            remainingBytes = bytes.Count > 11 ? bytes.Skip(11) : PiccoloProtocolExtensions.EmptyByteArray;
            return (spaceId, length, address);
        }
        
    }
}
