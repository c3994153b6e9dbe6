/*
 * Builds and sends a parameterless request, command 21 and subcommand 0 on service 2, for which no
 * reply is decoded. CreateCommand checks capability bit 0 and wraps the two-byte payload in a
 * null-response packet, and NoOpAsync hands that packet to the command processor. FromBytes checks
 * the same two identifier bytes when parsing a request.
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
    internal class ImuNoOpV1Command : IImuNoOpV1Command, IIsSupportedCommand
    {
        private readonly ICategorizedLogger? _logger;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        public bool IsSupported { get; }
        private readonly bool _isProgrammingLockRequired = false;

        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 21;
        public static byte SubcmdId { get; } = 0;

        public const int CapabilityBitIndex = 0;

        public ImuNoOpV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            this._logger = logger;
            // The capability index matches the subcommand id here (both 0), the same pairing used
            // by the other commands: 2/2, 6/6 and 7/7.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task NoOpAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing ImuNoOpV1()");
            // The returned task carries no payload; the caller learns only whether the command
            // completed or failed.
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand() {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating ImuNoOpV1()");
            // Unlike the status command, no response decoder is supplied here.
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
        /// Indexes the first two bytes without checking Count, so at least two must be present.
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
