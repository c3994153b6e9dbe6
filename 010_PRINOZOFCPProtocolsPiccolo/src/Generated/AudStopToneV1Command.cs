/*
 * Builds and sends a parameterless stop-tone request on Piccolo service 2 whose payload is two
 * bytes: 17, then 9. StopToneAsync goes through CreateCommand, which throws unless capability bit
 * 9 was in the set given to the constructor. CreateCommand then wraps ToBytes in a packetized
 * command with no response body for the command processor. FromBytes confirms that a payload
 * begins with those two bytes and returns the bytes after them.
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
}

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AudStopToneV1Command : IAudStopToneV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 17;
        public static byte SubcmdId { get; } = 9;
        public const int CapabilityBitIndex = 9;
        public bool IsSupported { get; }

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        private readonly bool _isProgrammingLockRequired = true;

        public AudStopToneV1Command(
                IPiccoloCommandProcessor commandProcessor,
                ISet<int> capabilities,
                ICategorizedLogger logger )
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Support is fixed from bit 9 at construction. It cannot be turned on later, and a
            // null capability set throws here.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task StopToneAsync()
        {
            // Because creation comes first, an unsupported tone stop throws to the caller before
            // logging and before a task is returned.
            var command = CreateCommand();
            _logger?.Debug($"Executing AudStopToneV1()");
            return _commandProcessor.ExecuteCommandAsync<INullResponse>( command );
        }

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if ( IsSupported == false ) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug($"Creating AudStopToneV1()");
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
            // Example: 17, 9 yields the empty array as remainingBytes. 17, 9, 4 yields the single
            // byte 4. 17, 10 throws on the subcommand check.
            if ( bytes.Array[bytes.Offset] != CmdId )
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if ( bytes.Array[bytes.Offset + 1] != SubcmdId )
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            remainingBytes = bytes.Count > 2 ? bytes.Skip( 2 ) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
