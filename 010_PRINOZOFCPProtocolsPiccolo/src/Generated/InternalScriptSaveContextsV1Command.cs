/*
 * Builds, sends and parses the ScriptSaveContexts v1 request, whose payload is the command id, a
 * count byte and a list of one-byte context indices. SaveContextsAsync calls CreateCommand, which
 * validates the arguments, encodes them with ToBytes and wraps them for service ServiceId before
 * the command processor executes them. FromBytes reads count as the number of index bytes that
 * follow it.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implementation for the ScriptSaveContexts(v1) command.
    /// </summary>
    internal class InternalScriptSaveContextsV1Command : IInternalScriptSaveContextsV1Command
    {
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public InternalScriptSaveContextsV1Command(IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
        }

        /// <inheritdoc />
        public Task SaveContextsAsync(byte count, IReadOnlyList<byte> contextIndices)
        {
            IPiccoloCommand<INullResponse> command = CreateCommand(count, contextIndices);

            // contextIndices is interpolated directly, so the log shows whatever the list's
            // ToString returns rather than hex bytes.
            _logger?.Debug($"Executing ScriptSaveContextsV1(count: {count}, contextIndices: {contextIndices})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(byte count, IReadOnlyList<byte> contextIndices)
        {
            // count must be 1 to 255 and contextIndices must be non-null. Whether the two agree is
            // not checked here.
            count.ThrowIfOutOfBounds(nameof(count), (byte)1, (byte)255);
            contextIndices.ThrowIfNull(nameof(contextIndices));

            _logger?.Debug($"Creating ScriptSaveContextsV1(count: {count}, contextIndices: {contextIndices})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(count, contextIndices), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Conversion from command fields to raw bytes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(byte count, IReadOnlyList<byte> contextIndices)
        {
            var bytes = new List<byte> { CmdId };
            bytes.AddRange(count.ToBigEndianBytes(1));
            // Example: count 2 with indices 05 07 gives CmdId 02 05 07, which is 2 + count bytes
            // when the list matches count.
            bytes.AddRange(contextIndices);

            return bytes;
        }

        /// <summary>
        /// Conversion from raw bytes to command fields.
        /// </summary>
        public static (byte count, IReadOnlyList<byte> contextIndices) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            byte count = bytes.Array[bytes.Offset + 1];
            // Index bytes start right after the count byte. If fewer than count are available, the
            // payload is too short and parsing throws.
            byte[] contextIndices = bytes.TakeRange(2, 2 + count).ToArray();
            if (contextIndices.Length < count)
            {
                throw new ArgumentOutOfRangeException(nameof(contextIndices), $"Bytes count is less than expected array length count.");
            }

            // The remainder starts after the header and the index bytes taken. In the example, a
            // trailing FF after 05 07 would come back alone; with no trailing bytes,
            // PiccoloProtocolExtensions.EmptyByteArray is used.
            remainingBytes = bytes.Count > 2 + contextIndices.Length ? bytes.Skip(2 + contextIndices.Length) : PiccoloProtocolExtensions.EmptyByteArray;

            return (count, contextIndices);
        }

        /// <summary>
        /// CreateCommand casts ServiceId to PiccoloServiceType, while CmdId is the first payload
        /// byte and the value FromBytes checks.
        /// </summary>
        public static byte ServiceId { get; } = 0xF0;

        public static byte CmdId { get; } = 0x64;

    }
}
