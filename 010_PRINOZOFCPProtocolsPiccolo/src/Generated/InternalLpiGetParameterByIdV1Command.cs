/*
 * Builds, sends and parses the LogicalParamRead request for a single parameter, using service 2
 * and command 81. GetParameterByIdAsync calls CreateCommand. CreateCommand refuses if capability
 * bit 17 was absent at construction; otherwise it wraps the five-byte payload from ToBytes in an
 * ExtendedPacketizationPiccoloCommand. That command is then handed to the command processor, which
 * routes the reply through ResponseDecoder into DecodeResponseFromAid to build and log the base
 * response object. FromBytes reverses ToBytes for a raw request payload.
 */
using PRINOZO.Common.Extensions.System;
#pragma warning disable 1591
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.Common.Logging;

    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    // Command Referenz:LogicalParamRead Service ID:2 Cmd ID:81 
    internal class InternalLpiGetParameterByIdV1Command : IInternalLpiGetParameterByIdV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Position in the capability set that must be present for IsSupported to be true.
        /// </summary>
        public const int CapabilityBitIndex = 17;

        public static byte ServiceId { get; } = 2;

        public static byte CmdId { get; } = 81;

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public InternalLpiGetParameterByIdV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            _logger = logger;
            // Support is decided once, here, from the capability set passed in, so later changes
            // to that set do not affect this instance.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<IInternalLpiGetParameterByIdV1BaseResponse> GetParameterByIdAsync(
            ushort contextId,
            ushort parameterId)
        {
            // Creating the command first means an unsupported command throws before anything is
            // logged or handed to the processor.
            var command = CreateCommand(contextId, parameterId);

            this._logger?.Debug($"Executing LpiGetParameterByIdV1(contextId: {contextId}, parameterId: {parameterId})");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Instance adapter that lets the command call the static decoder with this instance's
        /// logger.
        /// </summary>
        private IInternalLpiGetParameterByIdV1BaseResponse ResponseDecoder(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, this._logger);

        public static IInternalLpiGetParameterByIdV1BaseResponse DecodeResponseFromAid(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes,
            ICategorizedLogger logger = null)
        {
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;

            var decodedCommand = new InternalLpiGetParameterByIdV1BaseResponse(responseFromAid, out remainingBytes);

            logger?.Debug($"Decoded {decodedCommand}");

            return decodedCommand;
        }

        // packed byte
        public IPiccoloCommand<IInternalLpiGetParameterByIdV1BaseResponse> CreateCommand(
            ushort contextId,
            ushort parameterId)
        {
            // Checked on every call, so an unsupported device fails here with
            // PiccoloProtocolCommandException before any request is built.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            contextId.ThrowIfOutOfBounds(nameof(contextId), ushort.MinValue, ushort.MaxValue);

            parameterId.ThrowIfOutOfBounds(nameof(parameterId), ushort.MinValue, ushort.MaxValue);

            this._logger?.Debug($"Creating LpiGetParameterByIdV1(contextId: {contextId}, parameterId: {parameterId})");
            return new ExtendedPacketizationPiccoloCommand<IInternalLpiGetParameterByIdV1BaseResponse>(
                (PiccoloServiceType) ServiceId,
                ToBytes(contextId, parameterId),
                this._isProgrammingLockRequired,
                ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(
            ushort contextId,
            ushort parameterId)
        {

            // The first byte 0x51 is 81, the same value as CmdId, which FromBytes checks. Example:
            // contextId 0x0102 and parameterId 0x0304 give 51 01 02 03 04, five bytes in total.
            var retVal = new List<byte> { 0x51 };
            retVal.AddRange(contextId.ToBigEndianBytes( 2));
            retVal.AddRange(parameterId.ToBigEndianBytes( 2));

            return retVal;
        }

        public static (ushort ContextId, ushort ParameterId) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Byte 0 must be the command id. Context and parameter are then read at offsets 1 and
            // 3, exactly where ToBytes writes them.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            var contextId = bytes.GetUInt16( 1, true);
            var parameterId = bytes.GetUInt16( 3, true);

            // Anything past the five request bytes is handed back as the remainder. An input of
            // exactly five bytes leaves the shared empty array.
            remainingBytes = bytes.Count > 5 ? bytes.Skip( 5) : PiccoloProtocolExtensions.EmptyByteArray;

            return (contextId, parameterId);
        }
    }
}
