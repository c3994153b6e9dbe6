/*
 * Sends a request to filter one QSpy object by type and id on service 2, with no reply body
 * expected. FilterQSpyObjectAsync builds the command through CreateCommand, which checks
 * capability bit 5 and wraps the ToBytes payload. FromBytes parses the same layout back into the
 * type and id. The payload is five bytes: command 23, then 5, a one-byte type and a two-byte
 * big-endian object id.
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
    internal class DebugFilterQSpyObjectV1Command : IDebugFilterQSpyObjectV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 23;
        public static byte SubcmdId { get; } = 5;
        public const int CapabilityBitIndex = 5;
        public bool IsSupported { get; }

        /// <summary>
        /// This flag is sent to the command as false, as for the other debug filter and the stream
        /// stop.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public DebugFilterQSpyObjectV1Command(
                IPiccoloCommandProcessor commandProcessor,
                ISet<int> capabilities,
                ICategorizedLogger logger )
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task FilterQSpyObjectAsync( QSpyFilterObjectTypes type, QSpyObjectIds id )
        {
            var command = CreateCommand( type, id );
            _logger?.Debug($"Executing DebugFilterQSpyObjectV1(type: QSpyFilterObjectTypes.{type}, id: QSpyObjectIds.{id})");
            return _commandProcessor.ExecuteCommandAsync<INullResponse>( command );
        }

        public IPiccoloCommand<INullResponse> CreateCommand( QSpyFilterObjectTypes type, QSpyObjectIds id )
        {
            // Capability is checked before any logging or encoding, so an unsupported device gets
            // an exception and no bytes are built.
            if ( IsSupported == false ) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug($"Creating DebugFilterQSpyObjectV1(type: QSpyFilterObjectTypes.{type}, id: QSpyObjectIds.{id})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse( (PiccoloServiceType) ServiceId,
                                                                            ToBytes( type, id ),
                                                                            _isProgrammingLockRequired );
        }

        public static IReadOnlyList<byte> ToBytes(QSpyFilterObjectTypes type, QSpyObjectIds id)
        {
            var bytes = new List<byte>()
            {
                CmdId/* CmdId */,
                (byte)CapabilityBitIndex,
            };
            bytes.AddRange(((int)type).ToBigEndianBytes(sizeof(byte))); // QSpyFilterObjectTypes
            // The id is written high byte first in two bytes. For example, type 1 and id 0x0102
            // give 23, 5, 1, 0x01, 0x02.
            bytes.AddRange(((int)id).ToBigEndianBytes(sizeof(ushort))); // QSpyObjectIds
            return bytes;
        }

        public static ( QSpyFilterObjectTypes Type, QSpyObjectIds Id ) FromBytes( ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes )
        {
            if ( bytes.Array[bytes.Offset] != CmdId )
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if ( bytes.Array[bytes.Offset + 1] != SubcmdId )
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var type = bytes.Array[ bytes.Offset + 2 ];
            // The id is read from the two bytes after the type byte, the counterpart of the
            // big-endian write in ToBytes.
            var id = (QSpyObjectIds) bytes.GetUInt16( 3, true );
            // Anything after the fixed five-byte layout is returned as remaining bytes for the
            // caller to parse.
            remainingBytes = bytes.Count > 5 ? bytes.Skip( 5 ) : PiccoloProtocolExtensions.EmptyByteArray;
            return ( (QSpyFilterObjectTypes) type, id );
        }
    }
}
