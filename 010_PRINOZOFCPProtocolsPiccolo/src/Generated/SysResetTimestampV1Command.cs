/*
 * Sends the timestamp reset request, two id bytes with no payload, and expects no response.
 * ResetTimestampAsync builds it with CreateCommand, which throws when the capability flag fixed in
 * the constructor is false. The processor then runs the packet.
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
    internal class SysResetTimestampV1Command : ISysResetTimestampV1Command, IIsSupportedCommand {
        public const int CapabilityBitIndex = 12;
        /// <summary>
        /// Initialised to true, so the packet built in CreateCommand carries the programming-lock
        /// flag set, while the sibling commands pass false.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;
        public bool IsSupported { get; }
        public SysResetTimestampV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger) {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        /// <summary>
        /// Exceptions from CreateCommand are thrown at the call, not through the returned task, and
        /// the execute message is then not logged.
        /// </summary>
        public Task ResetTimestampAsync() {
            IPiccoloCommand<INullResponse> command = CreateCommand();
            _logger?.Debug("Executing SysResetTimestampV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        public IPiccoloCommand<INullResponse> CreateCommand() {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating SysResetTimestampV1()");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }
        public static IReadOnlyList<byte> ToBytes() {
            // No version or payload byte follows the two ids.
            var bytes = new List<byte> { CmdId, SubcmdId };
            return bytes;
        }
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // Everything past the two id bytes is returned as the remainder; exactly two bytes
            // gives the shared empty array.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 0x10;
        public static byte SubcmdId { get; } = 0xc;
    }
}
