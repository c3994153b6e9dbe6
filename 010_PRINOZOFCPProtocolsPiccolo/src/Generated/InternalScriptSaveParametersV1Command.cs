/*
 * Builds, sends and decodes ScriptSaveParametersV1, which carries one context ID and a counted
 * list of parameter IDs under service 240 and command 102. SaveParametersAsync goes through
 * CreateCommand, which checks and logs the arguments before ToBytes produces the payload for the
 * injected processor. FromBytes reverses ToBytes. It uses the count byte alone to decide how many
 * two-byte IDs to read, then returns any trailing bytes.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalScriptSaveParametersV1Command : IInternalScriptSaveParametersV1Command
    {
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public InternalScriptSaveParametersV1Command(IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;

            _logger = logger;
        }

        public Task SaveParametersAsync(ushort contextId, byte count, IReadOnlyList<ushort> parameterIds)
        {
            // Validation in CreateCommand happens before the Executing log line, so bad arguments
            // never reach the processor.
            var protocolCommand = CreateCommand(contextId, count, parameterIds);

            _logger?.Debug($"Executing ScriptSaveParametersV1(contextId: {contextId}, count: {count}, parameterIds: {parameterIds})");

            return _commandProcessor.ExecuteCommandAsync(protocolCommand, CancellationToken.None);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(ushort contextId, byte count, IReadOnlyList<ushort> parameterIds)
        {
            contextId.ThrowIfOutOfBounds(nameof(contextId), (ushort)0, (ushort)65535);

            // count must be 1–255, so a zero count cannot be sent through this path. The static
            // ToBytes, called directly, would still encode one.
            count.ThrowIfOutOfBounds(nameof(count), (byte)1, (byte)255);

            // Only null is rejected; the list's length is not compared with count.
            parameterIds.ThrowIfNull(nameof(parameterIds));

            _logger?.Debug($"Creating ScriptSaveParametersV1(contextId: {contextId}, count: {count}, parameterIds: {parameterIds})");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(contextId, count, parameterIds), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Layout: CmdId, contextId (2 bytes), count (1 byte), then each ID as 2 bytes in list
        /// order. Example: contextId 7, count 2 and IDs {10, 20} give eight bytes: 0x66 00 07 02 00
        /// 0A 00 14.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ushort contextId, byte count, IReadOnlyList<ushort> parameterIds)
        {
            var buffer = new List<byte>();

            buffer.Add(CmdId);

            buffer.AddRange(contextId.ToBigEndianBytes(2));
            // The count byte is written as passed rather than taken from parameterIds.Count, and
            // FromBytes sizes the list from this byte.
            buffer.AddRange(count.ToBigEndianBytes(1));

            var parameterIds_bytes = new List<byte>();

            foreach (var parameterId in parameterIds)
            {
                parameterIds_bytes.AddRange(parameterId.ToBigEndianBytes(2));
            }

            buffer.AddRange(parameterIds_bytes);

            return buffer;
        }

        public static (ushort ContextId, byte Count, IReadOnlyList<ushort> ParameterIds) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array![bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            ushort contextId = bytes.GetUInt16(1);

            // A single byte, so it is read directly from the backing array at segment offset 3.
            byte count = bytes.Array![bytes.Offset + 3];

            var parameterIds_list = new List<ushort>();

            // count * 2 is computed as int, so 255 gives 510 without byte overflow. i steps by two
            // and each ID is read at i + 4; for count 2 that means offsets 4 and 6.
            for (int i = 0; i < count * 2; i += 2)
            {
                parameterIds_list.Add(bytes.GetUInt16(i + 4));
            }

            ushort[] parameterIds = parameterIds_list.ToArray();

            // Consumed length is four header bytes plus two per ID; count 2 consumes 8. Anything
            // after that is returned; otherwise the shared empty array is.
            remainingBytes = bytes.Count > 4 + (parameterIds.Length * 2) ? bytes.Skip(4 + (parameterIds.Length * 2)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (contextId, count, parameterIds);
        }

        public static byte ServiceId { get; } = 240;

        public static byte CmdId { get; } = 102;
    }
}
