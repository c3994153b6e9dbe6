/*
 * Builds, sends and parses a five-byte request on service 0xF0. The request holds command byte
 * 0x02, a flags byte, a two-byte contextId and a fixed trailing byte 8. SaveContextAsync asks
 * CreateCommand for a checked command and hands it to the injected processor. CreateCommand
 * validates the arguments, encodes them through ToBytes and wraps the payload with the service id
 * and the lock flag. FromBytes reverses ToBytes and also returns whatever follows the five bytes
 * it reads.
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
    internal class InternalScriptSaveContextV1Command :
        IInternalScriptSaveContextV1Command
    {
        public InternalScriptSaveContextV1Command(IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
        }

        /// <summary>
        /// Not an async method, so an argument rejected by CreateCommand throws from this call
        /// itself, before the execute message is logged or the processor sees a command.
        /// </summary>
        public Task SaveContextAsync(byte flags, ushort contextId)
        {
            var command = CreateCommand(flags, contextId);
            _logger?.Debug($"Executing ScriptSaveContextV1(flags: {flags}, contextId: {contextId})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(byte flags, ushort contextId)
        {
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(flags, nameof(flags), min: 0, max: 255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(contextId, nameof(contextId), min: 0, max: 65535);
            _logger?.Debug($"Creating ScriptSaveContextV1(flags: {flags}, contextId: {contextId})");
            return new PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(flags, contextId), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(byte flags, ushort contextId)
        {
            var bytes = new List<byte>() { 0x02 }; // CmdId
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(flags, 1)); // flags
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(contextId, 2)); // contextId
            // FromBytes rejects any value in this position other than 8, so a change to this byte
            // must be matched there.
            bytes.AddRange(8.ToBigEndianBytes(1)); // fileTypeId (fixed value)
            return bytes;
        }

        public static (byte flags, ushort contextId) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            var flags = (byte)bytes.Array[bytes.Offset + 1];
            var contextId = bytes.GetUInt16(2);
            if (bytes.Array[bytes.Offset + 4] != 8) throw new PiccoloProtocolCommandException("Unexpected fileTypeId value");
            // A segment longer than the five consumed bytes yields the rest; for example, seven
            // bytes leave two. Exactly five yields the shared empty array.
            remainingBytes = bytes.Count > (5) ? bytes.Skip<byte>((5)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (flags, contextId);
        }

        public static byte ServiceId { get; } = 0xF0;
        public static byte CmdId { get; } = 0x02;
        public static FileTypeIds FileTypeId { get; } = FileTypeIds.ContextData;

        /// <summary>
        /// Fixed at false and passed into each command CreateCommand builds.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
    }
}
