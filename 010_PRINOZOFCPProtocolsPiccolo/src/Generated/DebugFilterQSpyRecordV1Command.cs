/*
 * Sends a request turning QSpy output for one record id on or off on service 2, expecting no reply
 * body. FilterQSpyRecordAsync goes through CreateCommand, which checks capability bit 6 and wraps
 * the ToBytes payload with the lock flag set to false. The payload is five bytes: command 23, then
 * 6, a flags byte and a two-byte big-endian record id. FromBytes reverses that layout.
 */
using PRINOZO.Common.Extensions.System;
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
    internal class DebugFilterQSpyRecordV1Command : IDebugFilterQSpyRecordV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 23;
        public static byte SubcmdId { get; } = 6;
        public const int CapabilityBitIndex = 6;
        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired = false;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public DebugFilterQSpyRecordV1Command(
                IPiccoloCommandProcessor commandProcessor,
                ISet<int> capabilities,
                ICategorizedLogger logger )
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Support is fixed at construction from capability bit 6, and CreateCommand throws on
            // every call when that bit is absent.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task FilterQSpyRecordAsync( bool enable, QSpyRecordIds id )
        {
            var command = CreateCommand( enable, id );
            _logger?.Debug($"Executing DebugFilterQSpyRecordV1(enable: {enable}, id: QSpyRecordIds.{id})");
            return _commandProcessor.ExecuteCommandAsync<INullResponse>( command );
        }

        public IPiccoloCommand<INullResponse> CreateCommand( bool enable, QSpyRecordIds id )
        {
            if ( IsSupported == false ) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug($"Creating DebugFilterQSpyRecordV1(enable: {enable}, id: QSpyRecordIds.{id})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse( (PiccoloServiceType) ServiceId,
                                                                            ToBytes( enable, id ),
                                                                            _isProgrammingLockRequired );
        }

        public static IReadOnlyList<byte> ToBytes(bool enable, QSpyRecordIds id)
        {
            var bytes = new List<byte>()
            {
                CmdId/* CmdId */,
                (byte)CapabilityBitIndex,
            };
            var enableFlags = (byte)0;
            // Only bit 0 carries the enable value, and the other flag bits stay zero. Example:
            // enable true with id 0x0010 gives 23, 6, 1, 0x00, 0x10.
            if ( enable ) enableFlags |= (byte)1;
            bytes.Add(enableFlags);
            bytes.AddRange(((int)id).ToBigEndianBytes(sizeof(ushort))); // QSpyRecordIds
            return bytes;
        }

        public static ( bool Enable, QSpyRecordIds Id ) FromBytes( ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes )
        {
            if ( bytes.Array[bytes.Offset] != CmdId )
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if ( bytes.Array[bytes.Offset + 1] != SubcmdId )
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var enableFlags = bytes.Array[ bytes.Offset + 2 ];
            // Only bit 0 is tested, so a flags byte such as 3 still decodes as enabled and the
            // higher bits are ignored.
            var enable = (enableFlags & 1) != 0;
            // The id is read from the two bytes after the flags byte, matching the big-endian
            // write in ToBytes.
            var id = (QSpyRecordIds) bytes.GetUInt16( 3, true );
            // Bytes beyond the fixed five are handed back as remainingBytes, and exactly five
            // bytes leave the shared empty array.
            remainingBytes = bytes.Count > 5 ? bytes.Skip( 5 ) : PiccoloProtocolExtensions.EmptyByteArray;
            return ( enable, id );
        }
    }
}
