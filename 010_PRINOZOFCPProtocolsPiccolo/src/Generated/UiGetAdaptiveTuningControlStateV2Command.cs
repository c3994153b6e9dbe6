/*
 * Builds, sends and parses the version-2 adaptive tuning control state request through an
 * IPiccoloCommandProcessor. Its request bytes match the V1 command exactly (0x12, 0x09 and the
 * AdaptiveTuningControl object id under service 0x02). It differs in gating support only on
 * capability bit 21, with no protocol version, and in decoding replies into
 * UiGetAdaptiveTuningControlStateV2Response with the V2 enums. GetAdaptiveTuningControlStateAsync
 * goes through CreateCommand to the processor, and ResponseDecoder handles the reply. The static
 * ToBytes and FromBytes write and check the request without an instance.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class UiGetAdaptiveTuningControlStateV2Command : IUiGetAdaptiveTuningControlStateV2Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x12;
        public static byte SubcmdId { get; } = 0x09;
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.AdaptiveTuningControl;
        /// <summary>
        /// Bit number looked up in the capabilities set, distinct from the bit 9 used by the V1
        /// command.
        /// </summary>
        public const int CapabilityBitIndex = 21;
        /// <summary>
        /// Passed unchanged to each command that CreateCommand builds.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        public UiGetAdaptiveTuningControlStateV2Command(
                IPiccoloCommandProcessor commandProcessor,
                ISet<int> capabilities,
                ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support depends only on whether the capability set contains 21. No protocol version
            // is taken or compared.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Executes the UiGetAdaptiveTuningControlStateV2 command
        /// </summary>
        /// <exception cref="PiccoloProtocolCommandException">Thrown if the command is not supported by the AiD or fails otherwise.</exception>
        public Task<IUiGetAdaptiveTuningControlStateV2Response> GetAdaptiveTuningControlStateAsync()
        {
            // CreateCommand throws for unsupported instances before anything is logged or sent.
            var cmd = CreateCommand();

            _logger?.Debug("Executing UiGetAdaptiveTuningControlStateV2()");

            return _commandProcessor.ExecuteCommandAsync(cmd);
        }

        /// <summary>
        /// Called by the command to decode the given response.
        /// </summary>
        private IUiGetAdaptiveTuningControlStateV2Response ResponseDecoder(
            ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // Uses this instance's logger when running the static decoder.
            var response = DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
            return response;
        }

        /// <summary>
        /// Decodes the UiGetAdaptiveTuningControlStateV2 _response from AiD.
        /// </summary>
        /// <param name="responseFromAid">The _response from AiD.</param>
        /// <param name="remainingBytes">All bytes from the aid that were not decoded.</param>
        /// <param name="logger">Optional logger.</param>
        public static IUiGetAdaptiveTuningControlStateV2Response DecodeResponseFromAid(
            ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // Parsing happens in the response constructor, which also reports the bytes following
            // this reply.
            var response = new UiGetAdaptiveTuningControlStateV2Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        /// <inheritdoc />
        /// <exception cref="PiccoloProtocolCommandException">Thrown if the command is not supported.</exception>
        public IPiccoloCommand<IUiGetAdaptiveTuningControlStateV2Response> CreateCommand()
        {
            // The flag never changes after construction, so an unsupported instance always throws
            // here.
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");

            _logger?.Debug("Creating UiGetAdaptiveTuningControlStateV2()");

            // Builds fresh request bytes on every call and attaches ResponseDecoder so replies
            // decode into the V2 response type.
            var cmd = new ExtendedPacketizationPiccoloCommand<IUiGetAdaptiveTuningControlStateV2Response>
                ((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);

            return cmd;
        }

        /// <summary>
        /// Serialize UiGetAdaptiveTuningControlStateV2 to bytes
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            // Four bytes: 0x12, 0x09 and the object id as two big-endian bytes. These are
            // identical to the V1 request.
            var bytes = new List<byte> { CmdId, SubcmdId };
            bytes.AddRange(((int)ObjectId).ToBigEndianBytes(2));

            return bytes;
        }

        /// <summary>
        /// Deserialize UiGetAdaptiveTuningControlStateV2 from bytes
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Validation follows request order, and a mismatched cmdId, subcmdId or objectId
            // throws PiccoloProtocolCommandException.
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

            if (bytes.GetUInt16(2, true) != (ushort)ObjectId)
                throw new PiccoloProtocolCommandException("Unexpected objectId value");

            // Anything after the fourth byte is returned. Otherwise the shared empty array is
            // returned.
            remainingBytes = bytes.Count > 4 ? bytes.Skip(4) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
