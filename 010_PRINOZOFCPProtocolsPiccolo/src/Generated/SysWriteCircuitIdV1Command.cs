/*
 * Builds, sends and parses the frame that writes a device's circuit id as a fixed 20-byte text
 * field. WriteCircuitIdAsync gets the command from CreateCommand and hands it to the command
 * processor. CreateCommand refuses to build anything unless the capability was present at
 * construction. It then wraps the ToBytes frame in a command that has no response payload and asks
 * for the programming lock. FromBytes reverses ToBytes for a frame that starts at the segment
 * offset, and returns any bytes after the frame. The frame uses the same service, command and
 * subcommand bytes as the device manufacturing data write, and only the two-byte id 0x542 tells
 * the two apart.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class SysWriteCircuitIdV1Command : ISysWriteCircuitIdV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Looked up in the capability set given to the constructor, and shared with the other
        /// subcommand-15 writes here.
        /// </summary>
        public const int CapabilityBitIndex = 15;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }
        
        /// <summary>
        /// Passed into every command built here, so the processor is told that this write needs the
        /// programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;
        
        public SysWriteCircuitIdV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Evaluated once, so the stored flag does not follow later changes to the set.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task WriteCircuitIdAsync(string circuitId)
        {
            var command = CreateCommand(circuitId);
            _logger?.Debug($"Executing SysWriteCircuitIdV1(circuitId: {circuitId})");
            // CreateCommand runs before this log line, so an unsupported device throws before
            // "Executing" is logged.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        public IPiccoloCommand<INullResponse> CreateCommand(string circuitId)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            
            _logger?.Debug($"Creating SysWriteCircuitIdV1(circuitId: {circuitId})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(circuitId),
                _isProgrammingLockRequired);
        }
        
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x10;
        public static byte SubcmdId { get; } = 15;
        public static DeviceManufacturingDataIds Id => DeviceManufacturingDataIds.CircuitId;

        public static IReadOnlyList<byte> ToBytes(string circuitId)
        {
            var bytes = new List<byte>
            {
                CmdId,
                SubcmdId
            };
            
            // Counts the two id bytes plus the fixed 20-byte text field, giving 22. The three
            // header bytes are not included.
            byte byteCount = (20) + 2;
            bytes.Add(byteCount);
            
            // The id comes from the literal 0x542, not from the Id property.
            bytes.AddRange(((ushort)0x542).ToBigEndianBytes(2));
            
            var localBytes = new List<byte>();
            if (!string.IsNullOrEmpty(circuitId))
            {
                localBytes.AddRange(Encoding.UTF8.GetBytes(circuitId));
            }
            
            // A null or empty id adds no text bytes before this step. TakeAndEnsureLength(20)
            // works to the same width that byteCount announces and that FromBytes reads back.
            bytes.AddRange(localBytes.TakeAndEnsureLength(20));
            
            return bytes;
        }
        
        public static string FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            var cmdId = bytes.Array[bytes.Offset];
            if (cmdId != CmdId)
            {
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            }
            
            var subcmdId = bytes.Array[bytes.Offset + 1];
            if (subcmdId != SubcmdId)
            {
                throw new PiccoloProtocolCommandException($"Unexpected subcmdId value");
            }
            
            var byteCount = bytes.Array[bytes.Offset + 2];
            
            var id = bytes.GetUInt16(3);
            if (id != 0x542)
            {
                throw new PiccoloProtocolCommandException($"Unexpected id value");
            }

            // The up to 20 bytes after the header are decoded as they are, with no trimming, so
            // every byte of the field goes into the returned string.
            var data = bytes.Skip(5).Take((20)).ToArray();

            var circuitId = Encoding.UTF8.GetString(data);
            
            // With byteCount 22 the frame spans 3 + 22 = 25 bytes. Anything from position 25 on
            // becomes remainingBytes, and otherwise the shared empty array is returned.
            remainingBytes = bytes.Count > (byteCount + 3) ? bytes.Skip(byteCount + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return circuitId;
        }
    }
}
