/*
 * Builds and sends a parameterless stop-indicator request on Piccolo service 2 whose payload is
 * two bytes: 17, then 11. StopIndicatorAsync goes through CreateCommand, which rejects the call
 * unless capability bit 11 was present at construction. CreateCommand then wraps the ToBytes
 * payload in a packetized command with no response body for the command processor to run.
 * FromBytes validates the same two header bytes and returns anything after them.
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
    internal class AudStopIndicatorV1Command : IAudStopIndicatorV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 17;
        public static byte SubcmdId { get; } = 11;
        public const int CapabilityBitIndex = 11;
        public bool IsSupported { get; }

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        private readonly bool _isProgrammingLockRequired = true;

        public AudStopIndicatorV1Command(
                IPiccoloCommandProcessor commandProcessor,
                ISet<int> capabilities,
                ICategorizedLogger logger )
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // The capability set is read only here. Later changes to it do not affect IsSupported,
            // and a null set throws.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task StopIndicatorAsync()
        {
            // Creation comes first, so the support check throws synchronously before the debug log
            // and before any task exists.
            var command = CreateCommand();
            _logger?.Debug($"Executing AudStopIndicatorV1()");
            return _commandProcessor.ExecuteCommandAsync<INullResponse>( command );
        }

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if ( IsSupported == false ) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug($"Creating AudStopIndicatorV1()");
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
            // Example: input 17, 11 matches both checks and yields the empty array. Input 17, 12
            // throws on the subcommand byte.
            if ( bytes.Array[bytes.Offset] != CmdId )
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if ( bytes.Array[bytes.Offset + 1] != SubcmdId )
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            remainingBytes = bytes.Count > 2 ? bytes.Skip( 2 ) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
