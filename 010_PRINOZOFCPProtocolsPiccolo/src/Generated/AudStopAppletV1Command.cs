/*
 * Builds and sends a parameterless stop-applet request on Piccolo service 2 whose payload is two
 * bytes: 17, then 13. StopAppletAsync calls CreateCommand, which checks the capability flag fixed
 * at construction. CreateCommand then wraps the ToBytes output in a packetized command with no
 * response body and hands it to the command processor. FromBytes is the inverse check for parsing
 * such a payload: it validates both header bytes and returns whatever follows them.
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
    internal class AudStopAppletV1Command : IAudStopAppletV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 17;
        public static byte SubcmdId { get; } = 13;
        public const int CapabilityBitIndex = 13;
        public bool IsSupported { get; }

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        private readonly bool _isProgrammingLockRequired = true;

        public AudStopAppletV1Command(
                IPiccoloCommandProcessor commandProcessor,
                ISet<int> capabilities,
                ICategorizedLogger logger )
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Support is decided once from the device capability set, so bit 13 must be present or
            // every later CreateCommand throws. A null set throws here.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task StopAppletAsync()
        {
            // CreateCommand runs before any task is created, so an unsupported command throws
            // straight to the caller rather than producing a faulted task.
            var command = CreateCommand();
            _logger?.Debug($"Executing AudStopAppletV1()");
            return _commandProcessor.ExecuteCommandAsync<INullResponse>( command );
        }

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if ( IsSupported == false ) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug($"Creating AudStopAppletV1()");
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
            // Example: a segment holding 17, 13, 5 passes both checks and leaves the single byte 5
            // as remainingBytes. Exactly 17, 13 leaves the shared empty array.
            if ( bytes.Array[bytes.Offset] != CmdId )
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if ( bytes.Array[bytes.Offset + 1] != SubcmdId )
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            remainingBytes = bytes.Count > 2 ? bytes.Skip( 2 ) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
