/*
 * Builds and decodes the request that asks the device to copy a block of non-volatile memory from
 * one target area to another. CopyMemoryAsync goes through CreateCommand, which checks the
 * capability flag and the arguments. CreateCommand then serializes them with ToBytes and wraps the
 * result in a command with no response payload, which is handed to the shared command processor.
 * FromBytes reads the same 16-byte layout back, so ToBytes and FromBytes must change together.
 * IsSupported is fixed from the capability set at construction, so later changes to that set do
 * not reach an existing instance.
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
    /// <summary>Copies Non Volatile Memory from one memory range to another</summary> 
    /// <remarks><para> On Piccolo. Supported on FW version 2.06 and greater</para></remarks>
    internal class InternalSysCopyMemoryV1Command : IInternalSysCopyMemoryV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// The capability bit index is also the subcommand byte written on the wire.
        /// </summary>
        public const int CapabilityBitIndex = 19;
        
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger       _logger;
        
        public bool IsSupported { get; }
        
        /// <summary>
        /// Passed into every command this class creates, so each copy request is marked as needing
        /// the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;
        
        public static byte  ServiceId { get; } = 2;
        public static byte  CmdId     { get; } = 16;
        public static byte  SubcmdId  { get; } = CapabilityBitIndex;
        
        public InternalSysCopyMemoryV1Command(IPiccoloCommandProcessor   commandProcessor,
                                              ISet<int>                  capabilities,
                                              ICategorizedLogger         logger)
        {
            _commandProcessor = commandProcessor;
            _logger           = logger;
            
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        
        public Task CopyMemoryAsync(CopyMemoryTargetIdsV1  sourceId,
                                    CopyMemoryTargetIdsV1  targetId,
                                    uint                   length,
                                    uint                   sourceAddress,
                                    uint                   targetAddress)
        {
            // CreateCommand runs first, so an unsupported or invalid call throws before anything
            // is logged or sent.
            var command = CreateCommand(sourceId, targetId, length, sourceAddress, targetAddress);
            
            _logger?.Debug($"Executing SysCopyMemoryV1(sourceId: CopyMemoryTargetIdsV1.{sourceId}, targetId: CopyMemoryTargetIdsV1.{targetId}, length: {length}, sourceAddress: {sourceAddress}, targetAddress: {targetAddress})");
            
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        public IPiccoloCommand<INullResponse> CreateCommand(CopyMemoryTargetIdsV1  sourceId,
                                                            CopyMemoryTargetIdsV1  targetId,
                                                            uint                   length,
                                                            uint                   sourceAddress,
                                                            uint                   targetAddress)
        {
            // Checked before argument validation, so a device without the capability bit reports
            // that instead of an argument error.
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            
            // Enum.IsDefined catches integers cast to CopyMemoryTargetIdsV1 that name no member,
            // which ToBytes would otherwise write out as they are.
            if (!(Enum.IsDefined(typeof(CopyMemoryTargetIdsV1),  sourceId))) throw new ArgumentException(FormattableString.Invariant($"Unsupported enum value {sourceId}"), nameof(sourceId));
            if (!(Enum.IsDefined(typeof(CopyMemoryTargetIdsV1),  targetId))) throw new ArgumentException(FormattableString.Invariant($"Unsupported enum value {targetId}"), nameof(targetId));
            
            // The lower bound of 1 leaves zero as the only length outside the range; both
            // addresses may take any uint value.
            length.ThrowIfOutOfBounds(nameof(length), (uint)1, (uint)4294967295);
            sourceAddress.ThrowIfOutOfBounds(nameof(sourceAddress), (uint)0, (uint)4294967295);
            targetAddress.ThrowIfOutOfBounds(nameof(targetAddress), (uint)0, (uint)4294967295);

            _logger?.Debug($"Creating SysCopyMemoryV1(sourceId: CopyMemoryTargetIdsV1.{sourceId}, targetId: CopyMemoryTargetIdsV1.{targetId}, length: {length}, sourceAddress: {sourceAddress}, targetAddress: {targetAddress})");

            // The service id byte is cast to PiccoloServiceType for the wrapper, which is built
            // with the serialized payload and the lock flag.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType) ServiceId,
                                                                           ToBytes(sourceId, targetId, length, sourceAddress, targetAddress),
                                                                           _isProgrammingLockRequired);
        }
        
        public static IReadOnlyList ToBytes(CopyMemoryTargetIdsV1  sourceId,
                                            CopyMemoryTargetIdsV1  targetId,
                                            uint                   length,
                                            uint                   sourceAddress,
                                            uint                   targetAddress)
        {
            // Frame layout: command byte, subcommand byte, one byte each for the source and target
            // ids, then length, source address and target address as four big-endian bytes each,
            // 16 bytes in all.
            var payload = new List<byte>()
            {
                CmdId,                     // CmdId Value override
                CapabilityBitIndex         // SubcmdId Value override
            };
            payload.AddRange(((int)sourceId)       .ToBigEndianBytes(1));
            payload.AddRange(((int)targetId)       .ToBigEndianBytes(1));
            // For example, a length of 256 is written as 00 00 01 00.
            payload.AddRange(length                .ToBigEndianBytes(4));
            payload.AddRange(sourceAddress         .ToBigEndianBytes(4));
            payload.AddRange(targetAddress         .ToBigEndianBytes(4));
            return payload;
        }
        
        public static (CopyMemoryTargetIdsV1 sourceId, CopyMemoryTargetIdsV1 targetId, uint length, uint sourceAddress, uint targetAddress) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Bytes are read straight from the backing array at the segment's offset, so the
            // segment must start at the command byte.
            if (bytes.Array[bytes.Offset + 0] != CmdId)    throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var sourceIdRaw = bytes.Array[bytes.Offset + 2];
            // A raw id byte that names no enum member raises ArgumentOutOfRangeException, not the
            // protocol exception used for header mismatches.
            if (!(Enum.IsDefined(typeof(CopyMemoryTargetIdsV1),  (CopyMemoryTargetIdsV1)sourceIdRaw)))
            {
                throw new ArgumentOutOfRangeException("sourceId", FormattableString.Invariant($"Unsupported enum value {sourceIdRaw}"));
            }
            var sourceId = (CopyMemoryTargetIdsV1)sourceIdRaw;
            var targetIdRaw = bytes.Array[bytes.Offset + 3];
            if (!(Enum.IsDefined(typeof(CopyMemoryTargetIdsV1),  (CopyMemoryTargetIdsV1)targetIdRaw)))
            {
                throw new ArgumentOutOfRangeException("targetId", FormattableString.Invariant($"Unsupported enum value {targetIdRaw}"));
            }
            var targetId = (CopyMemoryTargetIdsV1)targetIdRaw;
            // The three 4-byte fields sit at offsets 4, 8 and 12, where ToBytes writes them.
            var length = bytes.GetUInt32(4, true);
            var sourceAddress = bytes.GetUInt32(8, true);
            var targetAddress = bytes.GetUInt32(12, true);
            // Anything past this frame's 16 bytes is returned as remaining bytes for the next
            // decoder.
            remainingBytes = bytes.Count > 16 ? bytes.Skip(16) : PiccoloProtocolExtensions.EmptyByteArray;
            return (sourceId, targetId, length, sourceAddress, targetAddress);
        }
        
    }
}
