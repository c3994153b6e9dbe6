/*
 * Sends a reset request made only of the command and subcommand ids and expects no response.
 * ResetAsync goes through CreateCommand, which throws a protocol exception when capability 5 was
 * not in the set given to the constructor. Otherwise the packet goes to the processor. FromBytes
 * checks the two ids and returns what follows as the remainder.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Logging;
using System.Collections.Concurrent;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
    internal class SysResetV1Command : ISysResetV1Command, IIsSupportedCommand {
        /// <summary>
        /// The constructor looks this index up in the capability set once; IsSupported does not
        /// change afterwards.
        /// </summary>
        public const int CapabilityBitIndex = 5;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;
        public bool IsSupported { get; }
        public SysResetV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger) {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        /// <summary>
        /// The method is not async, so the unsupported-command exception is raised at the call and
        /// the execute message is not logged.
        /// </summary>
        public Task ResetAsync() {
            IPiccoloCommand<INullResponse> command = CreateCommand();
            _logger?.Debug("Executing SysResetV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        public IPiccoloCommand<INullResponse> CreateCommand() {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating SysResetV1()");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }
        public static IReadOnlyList<byte> ToBytes() {
            var bytes = new List<byte> { CmdId, SubcmdId };
            return bytes;
        }
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            // Both id bytes must be present, and a mismatch in either one throws before any
            // remainder is set.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 0x10;
        public static byte SubcmdId { get; } = 0x5;
    }
}
