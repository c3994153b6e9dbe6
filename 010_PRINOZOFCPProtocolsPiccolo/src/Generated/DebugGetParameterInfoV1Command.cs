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
    /// <remarks>
    /// Command Symbol: PCLO_LPI_DEBUG_GET_PARAMETER_INFO_V1_RESPONSE
    ///
    /// Versions of the LP Interface with this command implemented:
    /// - LPI v1.11.0
    ///
    /// Capability bit indices for this command:
    /// - 8
    /// </remarks>
    internal class DebugGetParameterInfoV1Command : IDebugGetParameterInfoV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// The capability bit index indicating support for this command
        /// </summary>
        public const int CapabilityBitIndex = 8;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        private readonly bool _isProgrammingLockRequired;
        public bool IsSupported { get; }

        /// <summary>
        /// Constructor for <see cref="IDebugGetParameterInfoV1Command"/>
        /// </summary>
        /// <param name="commandProcessor">An <see cref="IPiccoloCommandProcessor"/> instance to use for all interactions with the AID</param>
        /// <param name="capabilities">Any known capabilities of the AID</param>
        /// <param name="logger">A logger instance to which trace messages pertaining to the operation of this command should be sent</param>
        public DebugGetParameterInfoV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is decided once, at construction, from capability bit 8. Later changes to
            // the capability set are not seen.
            IsSupported = capabilities.Contains(/* CapabilityBitIndex */ 8);
        }

        /// <inheritdoc />
        public Task<IDebugGetParameterInfoV1Response> GetParameterInfoAsync(ushort contextId, ushort parameterId)
        {
            var command = CreateCommand(contextId, parameterId);
            _logger?.Debug($"Executing DebugGetParameterInfoV1(contextId: {contextId}, parameterId: {parameterId})");
            // This call is not cancellable, because the token is always None.
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }

        /// <summary>
        /// An instance wrapper, so the command packet decodes with this command's logger.
        /// </summary>
        private IDebugGetParameterInfoV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        /// <summary>
        /// Decodes a packet received from the AID to produce an <see cref="IDebugGetParameterInfoV1Response"/> POCO
        /// </summary>
        /// <param name="responseFromAid">The packet received from the AID</param>
        /// <param name="remainingBytes">The remaining bytes after decoding</param>
        /// <param name="logger">An <see cref="ICategorizedLogger"/> to which trace messages pertaining to the operation of this method should be sent</param>
        /// <returns>A decoded <see cref="IDebugGetParameterInfoV1Response"/> POCO</returns>
        public static IDebugGetParameterInfoV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new DebugGetParameterInfoV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        /// <inheritdoc />
        public IPiccoloCommand<IDebugGetParameterInfoV1Response> CreateCommand(ushort contextId, ushort parameterId)
        {
            // Rejects the request before any bytes are built, so an unsupported device is never
            // sent this command.
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");

            // Both bounds span the full ushort range, so these checks cannot fail as written.
            contextId.ThrowIfOutOfBounds(nameof(contextId), (ushort)0, (ushort)65535);
            parameterId.ThrowIfOutOfBounds(nameof(parameterId), (ushort)0, (ushort)65535);
            _logger?.Debug($"Creating DebugGetParameterInfoV1(contextId: {contextId}, parameterId: {parameterId})");
            // _isProgrammingLockRequired is never assigned here, so it keeps its default of false.
            return new ExtendedPacketizationPiccoloCommand<IDebugGetParameterInfoV1Response>((PiccoloServiceType)ServiceId, ToBytes(contextId, parameterId), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Converts the POCO to a byte array suitable for passing to a wrapper interface
        /// </summary>
        /// <param name="contextId">The ContextId of the parameter</param>
        /// <param name="parameterId">The ParameterId of the parameter</param>
        public static IReadOnlyList<byte> ToBytes(ushort contextId, ushort parameterId)
        {
            // Request layout: CmdId, SubcmdId, then contextId and parameterId as 2-byte big-endian
            // values, 6 bytes in all. For example, contextId 1 and parameterId 5 give 23 08 00 01
            // 00 05.
            var bytes = new List<byte> { CmdId, SubcmdId };
            bytes.AddRange(contextId.ToBigEndianBytes(2));
            bytes.AddRange(parameterId.ToBigEndianBytes(2));
            return bytes;
        }

        /// <summary>
        /// Converts a byte array to a POCO
        /// </summary>
        /// <param name="bytes">The raw bytes from a stream of data</param>
        /// <param name="remainingBytes">The remaining bytes after decoding</param>
        public static (ushort contextId, ushort parameterId) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Input is assumed to hold at least 6 bytes. No count check comes before these reads.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

            var contextId = bytes.GetUInt16(2, true);
            var parameterId = bytes.GetUInt16(4, true);
            // Six bytes are consumed. Anything after them is handed back in remainingBytes.
            remainingBytes = bytes.Count > 6 ? bytes.Skip(6) : PiccoloProtocolExtensions.EmptyByteArray;

            return (contextId, parameterId);
        }

        /// <summary>
        /// The service id for this command
        /// </summary>
        public static byte ServiceId { get; } = 2;
        /// <summary>
        /// The command id for this command
        /// </summary>
        public static byte CmdId { get; } = 23;
        /// <summary>
        /// The subcommand id for this command
        /// </summary>
        public static byte SubcmdId { get; } = 8;
    }
}
