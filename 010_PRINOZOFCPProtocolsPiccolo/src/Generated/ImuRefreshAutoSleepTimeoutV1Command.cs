/*
 * Builds and sends a parameterless request, command 21 and subcommand 7 on service 2, for which no
 * reply is decoded. CreateCommand checks capability bit 7 before building the two-byte packet, and
 * RefreshAutoSleepTimeoutAsync passes that packet to the command processor. FromBytes checks the
 * two identifier bytes of a received request and returns whatever follows them.
 */
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class ImuRefreshAutoSleepTimeoutV1Command : IImuRefreshAutoSleepTimeoutV1Command, IIsSupportedCommand
    {
        private readonly ICategorizedLogger? _logger;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        public bool IsSupported { get; }
        private readonly bool _isProgrammingLockRequired = false;

        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 21;
        public static byte SubcmdId { get; } = 7;

        public const int CapabilityBitIndex = 7;

        public ImuRefreshAutoSleepTimeoutV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            this._logger = logger;
            // Support is decided once here from capability bit 7; later calls rely on this stored
            // result.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task RefreshAutoSleepTimeoutAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing ImuRefreshAutoSleepTimeoutV1()");
            // The returned task carries no payload, only completion or failure.
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// The support check throws before any packet is built. Because the calling method is not
        /// async, the caller sees the exception directly.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand() {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating ImuRefreshAutoSleepTimeoutV1()");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }
        
        public static IReadOnlyList<byte> ToBytes()
        {
            var result = new List<byte>();
            result.Add(CmdId);
            result.Add(SubcmdId);
            return result;
        }
        /// <summary>
        /// Indexes two bytes without checking Count. With exactly two bytes the empty segment comes
        /// back; with more, the rest follows.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset+0] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset+1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            remainingBytes = bytes.Count>2?bytes.Skip(2):PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
