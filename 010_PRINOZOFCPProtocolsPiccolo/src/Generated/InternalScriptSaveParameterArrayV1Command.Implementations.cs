/*
 * Builds, sends and parses a fixed nine-byte request on service 0xF0 that names a slice of a
 * parameter array within a context. It holds command byte 0x53 followed by contextId, parameterId,
 * elementIndex and elementCount, two bytes each. SaveParameterArrayAsync creates the command
 * through CreateCommand, which checks all four values and wraps the ToBytes payload with the
 * service id and lock flag. The command then goes to the injected processor. FromBytes reads the
 * four fields at fixed offsets and returns any bytes past the ninth.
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
    internal class InternalScriptSaveParameterArrayV1Command :
        IInternalScriptSaveParameterArrayV1Command
    {
        public InternalScriptSaveParameterArrayV1Command(IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
        }

        /// <summary>
        /// Exceptions from CreateCommand propagate directly from this call; only a command that
        /// passed every check is logged as executing and sent.
        /// </summary>
        public Task SaveParameterArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount)
        {
            var command = CreateCommand(contextId, parameterId, elementIndex, elementCount);
            _logger?.Debug($"Executing ScriptSaveParameterArrayV1(contextId: {contextId}, parameterId: {parameterId}, elementIndex: {elementIndex}, elementCount: {elementCount})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount)
        {
            // Each range covers the whole ushort type, so any contextId, parameterId or
            // elementIndex passes, and so does an elementCount of 0.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(contextId, nameof(contextId), min: 0, max: 65535);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(parameterId, nameof(parameterId), min: 0, max: 65535);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(elementIndex, nameof(elementIndex), min: 0, max: 65535);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(elementCount, nameof(elementCount), min: 0, max: 65535);
            _logger?.Debug($"Creating ScriptSaveParameterArrayV1(contextId: {contextId}, parameterId: {parameterId}, elementIndex: {elementIndex}, elementCount: {elementCount})");
            return new PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(contextId, parameterId, elementIndex, elementCount), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount)
        {
            // Offset 0 holds the command byte, followed by two-byte fields at offsets 1, 3, 5 and
            // 7, which FromBytes reads in the same order.
            var bytes = new List<byte>() { 0x53 }; // CmdId
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(contextId, 2)); // contextId
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(parameterId, 2)); // parameterId
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(elementIndex, 2)); // elementIndex
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(elementCount, 2)); // elementCount
            return bytes;
        }

        public static (ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            var contextId = bytes.GetUInt16(1);
            var parameterId = bytes.GetUInt16(3);
            var elementIndex = bytes.GetUInt16(5);
            var elementCount = bytes.GetUInt16(7);
            // Nine bytes are consumed. For a twelve-byte segment the last three are returned, and
            // an exact nine-byte segment yields the shared empty array.
            remainingBytes = bytes.Count > (9) ? bytes.Skip<byte>((9)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (contextId, parameterId, elementIndex, elementCount);
        }

        public static byte ServiceId { get; } = 0xF0;
        public static byte CmdId { get; } = 0x53;

        /// <summary>
        /// Always false in this class and passed unchanged into every command CreateCommand builds.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
    }
}
