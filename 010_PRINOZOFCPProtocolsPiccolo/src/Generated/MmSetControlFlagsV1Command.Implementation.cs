/*
 * Builds, sends, encodes and decodes a Piccolo command that carries one flag bit plus an inhibit
 * byte and a force byte, and whose response has no payload. SetControlFlagsAsync calls
 * CreateCommand, which refuses to build anything unless the capability set given to the
 * constructor contains index 4. CreateCommand then wraps the ToBytes payload in an
 * extended-packetization command that asks for the programming lock and hands it to the command
 * processor. FromBytes reads that same layout back from a byte segment.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class MmSetControlFlagsV1Command : IMmSetControlFlagsV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 4;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly Common.Logging.ICategorizedLogger _logger;
        public bool IsSupported { get; }
        /// <summary>
        /// Passed as the last argument of every command CreateCommand builds, so each one is sent
        /// as needing the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;

        public MmSetControlFlagsV1Command( IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, Common.Logging.ICategorizedLogger logger )
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Computed once here; a capability set changed after construction does not update it.
            IsSupported = capabilities.Contains( CapabilityBitIndex );
        }

        public Task SetControlFlagsAsync( bool setBitsToOne, byte inhibit = 0, byte force = 0 )
        {
            var command = CreateCommand( setBitsToOne, inhibit, force );
            // Runs after CreateCommand, so an unsupported command throws before anything is logged
            // or executed.
            _logger?.Debug( $"Executing MmSetControlFlagsV1(setBitsToOne: {setBitsToOne}, inhibit: {inhibit}, force: {force})" );
            return _commandProcessor.ExecuteCommandAsync( command );
        }

        public IPiccoloCommand<INullResponse> CreateCommand( bool setBitsToOne, byte inhibit = 0, byte force = 0 )
        {
            if( !IsSupported ) throw new PiccoloProtocolCommandException( "Command not supported" );
            inhibit.ThrowIfOutOfBounds( nameof( inhibit ), 0, 255 );
            force.ThrowIfOutOfBounds( nameof( force ), 0, 255 );
            _logger?.Debug( $"Creating MmSetControlFlagsV1(setBitsToOne: {setBitsToOne}, inhibit: {inhibit}, force: {force})" );
            return new ExtendedPacketizationPiccoloCommandWithNullResponse( ( PiccoloServiceType )ServiceId, ToBytes( setBitsToOne, inhibit, force ), _isProgrammingLockRequired );
        }

        public static IReadOnlyList<byte> ToBytes( bool setBitsToOne, byte inhibit, byte force )
        {
            // Payload is six bytes: CmdId, SubcmdId, length, flag byte, inhibit, force. For
            // example, setBitsToOne true, inhibit 5, force 0 gives 1B 04 03 01 05 00.
            var bytes = new List<byte>() { CmdId, SubcmdId };
            // The length counts only the three argument bytes that follow it.
            var len = ( byte )3;
            bytes.Add( len );
            var argValue = ( byte )0;
            // Only bit 0 of the flag byte is used; the other seven stay zero.
            if( setBitsToOne ) argValue |= 0x01;
            bytes.Add( argValue );
            bytes.AddRange( inhibit.ToBigEndianBytes( 1 ) );
            bytes.AddRange( force.ToBigEndianBytes( 1 ) );
            return bytes;
        }

        public static (byte argLength, bool setBitsToOne, byte inhibit, byte force) FromBytes( ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes )
        {
            if( bytes.Array[ bytes.Offset ]!=CmdId ) throw new PiccoloProtocolCommandException( "Unexpected cmdId value" );
            if( bytes.Array[ bytes.Offset + 1 ]!=SubcmdId ) throw new PiccoloProtocolCommandException( "Unexpected subcmdId value" );
            // Only the low four bits of the length byte are kept, so a length byte of 0x13 reads
            // as 3.
            var argLength = ( byte )( bytes.Array[ bytes.Offset + 2 ] & 0xf );
            // When the segment ends early, the fields past its end come back as false or 0 instead
            // of throwing.
            var setBitsToOne = bytes.Count>=4 && ( bytes.Array[ bytes.Offset + 3 ]&0x01 )!=0;
            var inhibit = bytes.Count<5 ? ( byte )0 : bytes.Array[ bytes.Offset + 4 ];
            var force = bytes.Count<6 ? ( byte )0 : bytes.Array[ bytes.Offset + 5 ];

            // The command takes argLength+3 bytes. With argLength 3, a six-byte segment leaves
            // nothing, and an eight-byte segment leaves its last two bytes.
            remainingBytes = bytes.Count > argLength+3 ? bytes.Skip( argLength+3 ) : PiccoloProtocolExtensions.EmptyByteArray;
            return (argLength, setBitsToOne, inhibit, force);
        }

        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x1B;
        public static byte SubcmdId { get; } = 0x04;
    }
}
