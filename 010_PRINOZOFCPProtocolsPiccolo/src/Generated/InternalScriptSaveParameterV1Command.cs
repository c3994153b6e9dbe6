/*
 * Builds, sends and decodes the ScriptSaveParameterV1 command, which carries a context ID and a
 * parameter ID under service 240 and command 81. SaveParameterAsync calls CreateCommand, which
 * validates and logs the arguments and then wraps the ToBytes payload in a command with a
 * null-response type. The injected processor then runs that command. FromBytes reads back the same
 * five-byte layout.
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
    internal class InternalScriptSaveParameterV1Command : IInternalScriptSaveParameterV1Command
    {
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// May be null: every log call uses ?., so a missing logger only turns off logging.
        /// </summary>
        private readonly ICategorizedLogger _logger;

        public InternalScriptSaveParameterV1Command(IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;

            _logger = logger;
        }

        public Task SaveParameterAsync(ushort contextId, ushort parameterId)
        {
            // CreateCommand runs first, so a rejected argument throws before the Executing message
            // is logged and before anything reaches the processor.
            var protocolCommand = CreateCommand(contextId, parameterId);

            _logger?.Debug($"Executing ScriptSaveParameterV1(contextId: {contextId}, parameterId: {parameterId})");

            return _commandProcessor.ExecuteCommandAsync(protocolCommand, CancellationToken.None);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(ushort contextId, ushort parameterId)
        {
            contextId.ThrowIfOutOfBounds(nameof(contextId), (ushort)0, (ushort)65535);

            parameterId.ThrowIfOutOfBounds(nameof(parameterId), (ushort)0, (ushort)65535);

            _logger?.Debug($"Creating ScriptSaveParameterV1(contextId: {contextId}, parameterId: {parameterId})");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(contextId, parameterId), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Five bytes: CmdId, then contextId and parameterId at two bytes each. Example: contextId
        /// 0x0102 and parameterId 0x0304 give 0x51 01 02 03 04, where 0x51 is CmdId 81.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ushort contextId, ushort parameterId)
        {
            var buffer = new List<byte>
            {
                CmdId
            };

            buffer.AddRange(contextId.ToBigEndianBytes(2));
            buffer.AddRange(parameterId.ToBigEndianBytes(2));

            return buffer;
        }

        public static (ushort ContextId, ushort ParameterId) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Indexing the backing array at Offset checks the segment's first byte even when the
            // segment starts partway into the array. A mismatch throws before any field is read.
            if (bytes.Array![bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Field offsets are relative to the segment start and match ToBytes: contextId at 1–2,
            // parameterId at 3–4.
            ushort contextId = bytes.GetUInt16(1);

            ushort parameterId = bytes.GetUInt16(3);

            // Bytes past the first five are handed back so a caller can decode what follows. An
            // exact five-byte segment yields the shared empty array.
            remainingBytes = bytes.Count > 5 ? bytes.Skip(5) : PiccoloProtocolExtensions.EmptyByteArray;

            return (contextId, parameterId);
        }

        public static byte ServiceId { get; } = 240;

        public static byte CmdId { get; } = 81;
    }
}
