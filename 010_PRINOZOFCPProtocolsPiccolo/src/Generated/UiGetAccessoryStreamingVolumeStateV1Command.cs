/*
 * Builds, sends and parses the request that reads the accessory streaming volume state (service
 * 0x02, command 0x12, subcommand 0x09) through an IPiccoloCommandProcessor. The constructor
 * decides support once, from the protocol version and the capability set.
 * GetAccessoryStreamingVolumeStateAsync calls CreateCommand, which wraps the four request bytes
 * from ToBytes and the ResponseDecoder delegate in an ExtendedPacketizationPiccoloCommand and
 * hands it to the processor. Replies are decoded by UiGetAccessoryStreamingVolumeStateV1Response
 * through DecodeResponseFromAid. The static ToBytes and FromBytes work without an instance, so a
 * request can be written or checked without a processor.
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
    internal class UiGetAccessoryStreamingVolumeStateV1Command : IUiGetAccessoryStreamingVolumeStateV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x12;
        public static byte SubcmdId { get; } = 0x09;
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.AccessoryStreamingVolume;
        /// <summary>
        /// Bit number looked up in the capabilities set passed to the constructor.
        /// </summary>
        public const int CapabilityBitIndex = 9;
        /// <summary>
        /// Passed unchanged to each command that CreateCommand builds.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        private readonly Version _protocolVersion;

        public bool IsSupported { get; }

        public UiGetAccessoryStreamingVolumeStateV1Command(
                Version protocolVersion,
                IPiccoloCommandProcessor commandProcessor,
                ISet<int> capabilities,
                ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            _protocolVersion = protocolVersion;

            var capabilityBitCheck = protocolVersion.CompareProtocolVersions(new Version(0, 9, 3, 0)) >= 0;
            IsSupported = !capabilityBitCheck && capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Executes the UiGetAccessoryStreamingVolumeStateV1 command
        /// </summary>
        /// <exception cref="PiccoloProtocolCommandException">Thrown if the command is not supported by the AiD or fails otherwise.</exception>
        public Task<IUiGetAccessoryStreamingVolumeStateV1Response> GetAccessoryStreamingVolumeStateAsync()
        {
            // CreateCommand runs first, so an unsupported command throws before anything is logged
            // or sent to the processor.
            var cmd = CreateCommand();

            _logger?.Debug("Executing UiGetAccessoryStreamingVolumeStateV1()");

            return _commandProcessor.ExecuteCommandAsync(cmd);
        }

        /// <summary>
        /// Called by the command to decode the given response.
        /// </summary>
        private IUiGetAccessoryStreamingVolumeStateV1Response ResponseDecoder(
            ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // Hands the instance logger to the static decoder, so every decoded reply is logged.
            var response = DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
            return response;
        }

        /// <summary>
        /// Decodes the UiGetAccessoryStreamingVolumeStateV1 _response from AiD.
        /// </summary>
        /// <param name="responseFromAid">The _response from AiD.</param>
        /// <param name="remainingBytes">All bytes from the aid that were not decoded.</param>
        /// <param name="logger">Optional logger.</param>
        public static IUiGetAccessoryStreamingVolumeStateV1Response DecodeResponseFromAid(
            ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // The response constructor parses the bytes and sets remainingBytes to whatever
            // follows this reply.
            var response = new UiGetAccessoryStreamingVolumeStateV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        /// <inheritdoc />
        /// <exception cref="PiccoloProtocolCommandException">Thrown if the command is not supported.</exception>
        public IPiccoloCommand<IUiGetAccessoryStreamingVolumeStateV1Response> CreateCommand()
        {
            // IsSupported is fixed at construction, so every call throws the same way until a new
            // instance is built.
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");

            _logger?.Debug("Creating UiGetAccessoryStreamingVolumeStateV1()");

            // ToBytes is called on every creation, and ResponseDecoder is bound to this instance
            // so it decodes with this instance's logger.
            var cmd = new ExtendedPacketizationPiccoloCommand<IUiGetAccessoryStreamingVolumeStateV1Response>
                ((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);

            return cmd;
        }

        /// <summary>
        /// Serialize UiGetAccessoryStreamingVolumeStateV1 to bytes
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The request is always four bytes: 0x12, 0x09, then ObjectId as two big-endian bytes
            // (high byte first).
            var bytes = new List<byte> { CmdId, SubcmdId };
            bytes.AddRange(((int)ObjectId).ToBigEndianBytes(2));

            return bytes;
        }

        /// <summary>
        /// Deserialize UiGetAccessoryStreamingVolumeStateV1 from bytes
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The bytes are checked in request order (cmdId, subcmdId, then objectId), and the
            // first mismatch throws PiccoloProtocolCommandException.
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

            if (bytes.GetUInt16(2, true) != (ushort)ObjectId)
                throw new PiccoloProtocolCommandException("Unexpected objectId value");

            // For a six-byte input, the last two bytes are returned. For exactly four bytes, the
            // shared empty array is returned.
            remainingBytes = bytes.Count > 4 ? bytes.Skip(4) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
