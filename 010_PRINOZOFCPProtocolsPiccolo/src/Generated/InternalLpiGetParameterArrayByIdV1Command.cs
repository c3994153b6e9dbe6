/*
 * Builds, encodes and sends the LpiGetParameterArrayByIdV1 request, and decodes its reply. The
 * constructor fixes IsSupported from capability bit 19. CreateCommand refuses to build a command
 * when that bit is absent; otherwise it serializes the four arguments with ToBytes and wraps them,
 * with ServiceId and the instance ResponseDecoder, in an ExtendedPacketizationPiccoloCommand.
 * GetParameterArrayByIdAsync hands that command to the command processor. The processor later
 * calls ResponseDecoder, which defers to the static DecodeResponseFromAid. FromBytes is the
 * inverse of ToBytes and reads a request back from its bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalLpiGetParameterArrayByIdV1Command : IInternalLpiGetParameterArrayByIdV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Index in the logical interface's capability set whose presence makes this command
        /// available.
        /// </summary>
        public const int CapabilityBitIndex = 19;

        private readonly bool _isProgrammingLockRequired;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        /// <summary>
        /// LpiGetParameterArrayByIdV1
        /// </summary>
        /// <param name="commandProcessor">Piccolo command processor</param>
        /// <param name="capabilities">Set of capability bits for logical interface</param>
        /// <param name="logger">Logger instance.</param>
        public InternalLpiGetParameterArrayByIdV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Evaluated once and stored, so later changes to the capabilities set do not affect
            // this instance.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// LpiGetParameterArrayByIdV1
        /// </summary>
        /// <param name="contextId">ContextId</param>
        /// <param name="parameterId">ParameterId</param>
        /// <param name="elementIndex">ElementIndex</param>
        /// <param name="elementCount">ElementCount</param>
        public Task<IInternalLpiGetParameterArrayByIdV1BaseResponse> GetParameterArrayByIdAsync(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount)
        {
            // CreateCommand runs synchronously, so an unsupported command throws from this call
            // itself rather than through the returned task.
            var command = CreateCommand(contextId: contextId, parameterId: parameterId, elementIndex: elementIndex, elementCount: elementCount);
            _logger?.Debug($"Executing LpiGetParameterArrayByIdV1(contextId: {contextId}, parameterId: {parameterId}, elementIndex: {elementIndex}, elementCount: {elementCount})");
            // Passing the default token means the execution cannot be cancelled from this method.
            return _commandProcessor.ExecuteCommandAsync(command, default(CancellationToken));
        }

        /// <summary>
        /// Instance adapter matching the ResponseDecoder delegate shape, so decoding can use this
        /// object's logger.
        /// </summary>
        private IInternalLpiGetParameterArrayByIdV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Static, so a reply can be decoded without a command instance. The logger is optional and
        /// only records the decoded result; remainingBytes receives whatever the base response
        /// constructor leaves after its part.
        /// </summary>
        public static IInternalLpiGetParameterArrayByIdV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            var response = new InternalLpiGetParameterArrayByIdV1BaseResponse(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        public IPiccoloCommand<IInternalLpiGetParameterArrayByIdV1BaseResponse> CreateCommand(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount)
        {
            // Checked before the arguments, so an unsupported interface fails with a protocol
            // exception whatever the inputs are.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported", null);
            }

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(contextId, nameof(contextId), ushort.MinValue, ushort.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(parameterId, nameof(parameterId), ushort.MinValue, ushort.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(elementIndex, nameof(elementIndex), ushort.MinValue, ushort.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(elementCount, nameof(elementCount), ushort.MinValue, ushort.MaxValue);
            _logger?.Debug($"Creating LpiGetParameterArrayByIdV1(contextId: {contextId}, parameterId: {parameterId}, elementIndex: {elementIndex}, elementCount: {elementCount})");

            // Binding the method group to the delegate type captures this instance, and through it
            // _logger, for later decoding.
            ExtendedPacketizationPiccoloCommand<IInternalLpiGetParameterArrayByIdV1BaseResponse>.ResponseDecoder responseDecoder = ResponseDecoder;

            return new ExtendedPacketizationPiccoloCommand<IInternalLpiGetParameterArrayByIdV1BaseResponse>((PiccoloServiceType)ServiceId,
                ToBytes(contextId, parameterId, elementIndex, elementCount), _isProgrammingLockRequired, responseDecoder);
        }

        /// <summary>
        /// The layout is the command id byte followed by the four values as two-byte big-endian
        /// fields, 9 bytes in all. For example, contextId 1, parameterId 0x0203, elementIndex 0 and
        /// elementCount 4 give 53 00 01 02 03 00 00 00 04.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount)
        {
            var data = new List<byte>
            {
                CmdId,
            };
            data.AddRange(contextId.ToBigEndianBytes(2));
            data.AddRange(parameterId.ToBigEndianBytes(2));
            data.AddRange(elementIndex.ToBigEndianBytes(2));
            data.AddRange(elementCount.ToBigEndianBytes(2));
            return data;
        }

        public static (ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Rejects any payload whose first byte is not this command's id before reading fields
            // at offsets 1, 3, 5 and 7, the positions ToBytes writes them to.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value", null);
            }
            var contextId = bytes.GetUInt16(1, true);
            var parameterId = bytes.GetUInt16(3, true);
            var elementIndex = bytes.GetUInt16(5, true);
            var elementCount = bytes.GetUInt16(7, true);
            // Anything past the 9-byte request is handed back as remaining bytes; exactly 9 bytes
            // yields the shared empty segment.
            remainingBytes = bytes.Count > 9 ? bytes.Skip(9) : PiccoloProtocolExtensions.EmptyByteArray;
            return (contextId, parameterId, elementIndex, elementCount);
        }

        /// <summary>
        /// Cast to PiccoloServiceType in CreateCommand to select the service the request is sent
        /// to.
        /// </summary>
        public static byte ServiceId => 2;

        public static byte CmdId => 0x53;
    }
}
