/*
 * Builds and sends a parameterless stop-real-time-data request on Piccolo service 2 whose payload
 * is two bytes: 17, then 15. StopRealTimeDataAsync calls CreateCommand, which first checks the
 * support flag computed from capability bit 15 in the constructor. CreateCommand then packs
 * ToBytes into a packetized command with no response body and gives it to the command processor.
 * FromBytes checks that a payload starts with those two bytes and hands back the rest.
 */
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#pragma warning disable CS1591
#pragma warning disable CS1572
#pragma warning disable CS1573

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AudStopRealTimeDataV1Command : IAudStopRealTimeDataV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 17;
        public static byte SubcmdId { get; } = 15;
        public const int CapabilityBitIndex = 15;
        public bool IsSupported { get; }

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        private readonly bool _isProgrammingLockRequired = true;

        public AudStopRealTimeDataV1Command(
                IPiccoloCommandProcessor commandProcessor,
                ISet<int> capabilities,
                ICategorizedLogger logger )
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Bit 15 of the capability set decides support once. Every CreateCommand call then
            // throws when it was missing, and a null set throws here.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task StopRealTimeDataAsync()
        {
            // The command is built before logging or executing, so an unsupported device surfaces
            // as a direct exception, not a faulted task.
            var command = CreateCommand();
            _logger?.Debug($"Executing AudStopRealTimeDataV1()");
            return _commandProcessor.ExecuteCommandAsync<INullResponse>( command );
        }

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if ( IsSupported == false ) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug($"Creating AudStopRealTimeDataV1()");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse( (PiccoloServiceType) ServiceId,
                                                                            ToBytes(),
                                                                            _isProgrammingLockRequired );
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            return new List<byte>()
            {
                CmdId/* CmdId */,
                (byte)CapabilityBitIndex,
            };
        }

        public static void FromBytes( ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes )
        {
            // Example: a segment 17, 15, 0, 1 passes and returns 0, 1 as remainingBytes. A first
            // byte other than 17 throws before the second byte is read.
            if ( bytes.Array[bytes.Offset] != CmdId )
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if ( bytes.Array[bytes.Offset + 1] != SubcmdId )
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            remainingBytes = bytes.Count > 2 ? bytes.Skip( 2 ) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
