using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Queries the ENS domains the product supports; the reply is parsed as a set of ints by the
    /// command type.
    /// </summary>
    internal class EnsGetCapabilitiesV1Command : IEnsGetCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// A product can support one or more ENS Domains. This command is a NO-OP that just returns the ENS Domain ID(s) that the product supports. Each ENS Domain Event definition must be capable to explain its own capabilities. This command returns a header with a length of zero. Following this header are groups of 8-bits numbers that represent the ENS Events supported by the product. Only ENS Events are supported in this command. The use of capability bits with values greater than 256 is invalid for this command. The ensCapabilityIndex parameter is ignored.
        /// 
        /// </summary>
        public const int CapabilityBitIndex = 1;
        /// <summary>
        /// Service 2 is shared with the emergency commands; the command byte 25 separates the
        /// capability queries from them.
        /// </summary>
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 25;
        public static byte SubcmdId { get; } = 1;

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public EnsGetCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Requires capability bit 1 in the set given at construction.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<ISet<int>> GetCapabilitiesAsync()
        {
            var command = CreateCommand();
            _logger?.Debug($"Executing EnsGetCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync<ISet<int>>(command);
        }
        
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug($"Creating EnsGetCapabilitiesV1()");
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType) ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            // The request is only cmd and subcmd with no length byte, unlike the emergency
            // commands, which always send one.
            var bytes = new List<byte> { CmdId, SubcmdId };
            return bytes;
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // Everything after the two-byte header is treated as remaining, since no length field
            // bounds it.
            remainingBytes = bytes.Count > 2
                ? bytes.Skip(2)
                : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
