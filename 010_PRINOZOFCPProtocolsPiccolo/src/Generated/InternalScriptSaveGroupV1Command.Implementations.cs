/*
 * Encodes, sends and decodes a six-byte request on service 0xF0. It holds command byte 0x61, a
 * flags byte, then a two-byte contextId and a two-byte groupId. SaveGroupAsync validates and
 * builds the command through CreateCommand before handing it to the injected processor, so an
 * argument that fails a check never reaches the processor. ToBytes and FromBytes share the same
 * fixed offsets, and FromBytes reports the bytes that follow the six it reads.
 */
using PRINOZO.Common.Logging;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalScriptSaveGroupV1Command :
        IInternalScriptSaveGroupV1Command
    {
        public InternalScriptSaveGroupV1Command(IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
        }

        /// <summary>
        /// Validation runs inside CreateCommand on the calling thread, so bounds errors surface as
        /// thrown exceptions rather than as a faulted task.
        /// </summary>
        public Task SaveGroupAsync(byte flags, ushort contextId, ushort groupId)
        {
            var command = CreateCommand(flags, contextId, groupId);
            _logger?.Debug($"Executing ScriptSaveGroupV1(flags: {flags}, contextId: {contextId}, groupId: {groupId})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(byte flags, ushort contextId, ushort groupId)
        {
            // These ranges cover the full byte and ushort types, so every value these parameter
            // types can hold lies inside them.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(flags, nameof(flags), min: 0, max: 255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(contextId, nameof(contextId), min: 0, max: 65535);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(groupId, nameof(groupId), min: 0, max: 65535);
            _logger?.Debug($"Creating ScriptSaveGroupV1(flags: {flags}, contextId: {contextId}, groupId: {groupId})");
            return new PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(flags, contextId, groupId), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(byte flags, ushort contextId, ushort groupId)
        {
            var bytes = new List<byte>() { 0x61 }; // CmdId
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(flags, 1)); // flags
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(contextId, 2)); // contextId
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(groupId, 2)); // groupId
            return bytes;
        }

        public static (byte flags, ushort contextId, ushort groupId) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            var flags = (byte)bytes.Array[bytes.Offset + 1];
            // contextId and groupId are read from offsets 2 and 4, the order ToBytes wrote them;
            // reordering the writes needs the same change here.
            var contextId = bytes.GetUInt16(2);
            var groupId = bytes.GetUInt16(4);
            // Six bytes are consumed; a longer segment yields the rest, so ten bytes leave four.
            remainingBytes = bytes.Count > (6) ? bytes.Skip<byte>((6)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (flags, contextId, groupId);
        }

        public static byte ServiceId { get; } = 0xF0;
        public static byte CmdId { get; } = 0x61;

        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
    }
}
