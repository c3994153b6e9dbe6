/*
 * Encodes, sends and decodes a variable-length request on service 0xF0 that carries a list of
 * context indices. The layout is command byte 0x67, a count byte, then two bytes per index.
 * SaveContextsAsync builds the command through CreateCommand, which checks count and the list
 * before ToBytes lays out the payload, and passes it to the injected processor. FromBytes walks
 * the same layout back, using the count byte to know how many indices follow, and returns any
 * trailing bytes.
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
    internal class InternalScriptSaveContextsV2Command :
        IInternalScriptSaveContextsV2Command
    {
        public InternalScriptSaveContextsV2Command(IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
        }

        public Task SaveContextsAsync(byte count, IReadOnlyList<ushort> contextIndices)
        {
            var command = CreateCommand(count, contextIndices);
            _logger?.Debug($"Executing ScriptSaveContextsV2(count: {count}, contextIndices: {contextIndices})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(byte count, IReadOnlyList<ushort> contextIndices)
        {
            // count must be 1 to 255, so a request with a zero count is refused. ToBytes writes
            // count as given and then every list element, so the two describe the same request
            // only when count equals contextIndices.Count.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(count, nameof(count), min: 1, max: 255);
            contextIndices.ThrowIfNull(nameof(contextIndices));
            _logger?.Debug($"Creating ScriptSaveContextsV2(count: {count}, contextIndices: {contextIndices})");
            return new PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(count, contextIndices), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(byte count, IReadOnlyList<ushort> contextIndices)
        {
            var bytes = new List<byte>();
            bytes.Add(0x67); // CmdId
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(count, 1)); // count
            List<byte> payloadContextIndices = new List<byte>();
            // Each index becomes two bytes in list order; three indices add six bytes after the
            // count byte.
            foreach (var contextIndex in contextIndices)
            {
                payloadContextIndices.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(contextIndex, 2)); // contextIndices
            }

            bytes.AddRange(payloadContextIndices);
            return bytes;
        }

        public static (byte count, IReadOnlyList<ushort> contextIndices) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            var count = (byte)bytes.Array[bytes.Offset + 1];
            List<ushort> contextIndices = new List<ushort>();
            // Reads count entries at offsets 2, 4 and so on; for count 3 the indices come from
            // offsets 2, 4 and 6.
            for (int i = 0; i <  count * 2; i += 2)
            {
                contextIndices.Add(bytes.GetUInt16(i + 2));
            }

            // The consumed length is 2 plus two bytes per decoded index, so with count 3 the
            // remainder starts at offset 8. When nothing is left, the shared empty array is
            // returned.
            remainingBytes = bytes.Count > (2 + (contextIndices.Count * 2)) ? bytes.Skip<byte>((2 + (contextIndices.Count * 2))) : PiccoloProtocolExtensions.EmptyByteArray;
            // ToArray hands back a fresh array rather than the working list.
            return (count, contextIndices: contextIndices.ToArray());
        }

        public static byte ServiceId { get; } = 0xF0;
        public static byte CmdId { get; } = 0x67;

        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
    }
}
