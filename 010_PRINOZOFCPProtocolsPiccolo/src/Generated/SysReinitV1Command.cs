/*
 * Builds and parses a reinitialise request that names one target memory, and runs it through the
 * command processor. ReinitAsync goes through CreateCommand, which throws when the capability flag
 * set in the constructor is false. Otherwise it wraps the ToBytes output in a packet that expects
 * no response. The wire form has no version byte: two id bytes and one memory byte.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using System.Collections.Concurrent;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
    internal class SysReinitV1Command : ISysReinitV1Command, IIsSupportedCommand {
        public const int CapabilityBitIndex = 6;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;
        public bool IsSupported { get; }
        public SysReinitV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger) {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        /// <summary>
        /// CreateCommand runs first and synchronously, so an unsupported command throws before the
        /// execute log line and before any task exists.
        /// </summary>
        public Task ReinitAsync(ReinitTargetMemoriesV1 memory) {
            IPiccoloCommand<INullResponse> command = CreateCommand(memory);
            _logger?.Debug($"Executing SysReinitV1(memory: ReinitTargetMemoriesV1.{memory})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        public IPiccoloCommand<INullResponse> CreateCommand(ReinitTargetMemoriesV1 memory) {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug($"Creating SysReinitV1(memory: ReinitTargetMemoriesV1.{memory})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(memory), _isProgrammingLockRequired);
        }
        public static IReadOnlyList<byte> ToBytes(ReinitTargetMemoriesV1 memory) {
            var bytes = new List<byte> { CmdId, SubcmdId };
            // The enum value is written as a single byte after the two ids.
            bytes.AddRange(((int)memory).ToBigEndianBytes(1));
            return bytes;
        }
        public static ReinitTargetMemoriesV1 FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // The segment must hold at least three bytes, since the memory byte at offset 2 is
            // read directly.
            var memory = (ReinitTargetMemoriesV1)bytes.Array[bytes.Offset + 2];
            // Anything after the fixed three bytes is passed back as the remainder.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
            return memory;
        }
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 0x10;
        public static byte SubcmdId { get; } = 0x6;
    }
}
