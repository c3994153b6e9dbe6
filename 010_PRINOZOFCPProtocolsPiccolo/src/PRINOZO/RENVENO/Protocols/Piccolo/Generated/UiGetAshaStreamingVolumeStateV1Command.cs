using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

// Generated code - do not edit.

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// This class implements the Ui.GetAshaStreamingVolumeState command.
    /// </summary>
    internal class UiGetAshaStreamingVolumeStateV1Command : IUiGetAshaStreamingVolumeStateV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// The capability bit for Ui.GetAshaStreamingVolumeState (9).
        /// </summary>
        public const int CapabilityBitIndex = 9;

        /// <summary>
        /// Gets the service identifier for this command (2).
        /// </summary>
        public static byte ServiceId { get; } = (byte)2;

        /// <summary>
        /// Gets the command identifier (18).
        /// </summary>
        public static byte CmdId { get; } = (byte)18;

        /// <summary>
        /// Gets the subcommand identifier (9).
        /// </summary>
        public static byte SubcmdId { get; } = (byte)9;

        /// <summary>
        /// Gets the object identifier for Ui.GetAshaStreamingVolumeState.
        /// </summary>
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.AshaStreamingVolume;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Gets a value indicating whether the command is supported by the current firmware version.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UiGetAshaStreamingVolumeStateV1Command"/> class.
        /// </summary>
        /// <param name="commandProcessor">The command processor instance to use when executing the command.</param>
        /// <param name="capabilities">The set of supported capabilities for the current firmware version.</param>
        /// <param name="logger">A logger instance to use when logging.</param>
        public UiGetAshaStreamingVolumeStateV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// This command can be used to retrieve and evaluate the current Ui state.
        /// </summary>
        /// <returns>Thrown if the command is not supported by the current firmware version.</returns>
        public Task<IUiGetAshaStreamingVolumeStateV1Response> GetAshaStreamingVolumeStateAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing UiGetAshaStreamingVolumeStateV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        private IUiGetAshaStreamingVolumeStateV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Decodes a response from an AID into a specific response instance.
        /// </summary>
        /// <param name="responseFromAid">The response from the AID.</param>
        /// <param name="remainingBytes">Any remaining bytes (that have not been processed).</param>
        /// <param name="logger">An optional logger instance.</param>
        /// <returns>The response.</returns>
        public static IUiGetAshaStreamingVolumeStateV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var responsePayload = new UiGetAshaStreamingVolumeStateV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {responsePayload}");
            return responsePayload;
        }

        /// <summary>
        /// This command can be used to retrieve and evaluate the current Ui state.
        /// </summary>
        /// <returns>Thrown if the command is not supported by the current firmware version.</returns>
        public IPiccoloCommand<IUiGetAshaStreamingVolumeStateV1Response> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug("Creating UiGetAshaStreamingVolumeStateV1()");
            return new ExtendedPacketizationPiccoloCommand<IUiGetAshaStreamingVolumeStateV1Response>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Encodes the command fields as bytes.
        /// </summary>
        /// <returns>The encoded bytes.</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            var result = new List<byte> { (byte)18, (byte)9 };
            result.AddRange(((int)UiControlObjectIds.AshaStreamingVolume).ToBigEndianBytes(2));
            return result;
        }

        /// <summary>
        /// Decodes the command fields from bytes.
        /// </summary>
        /// <param name="bytes">The bytes to decode from.</param>
        /// <param name="remainingBytes">Any remaining bytes (that have not been processed).</param>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            if (bytes.GetUInt16(2, true) != (ushort)UiControlObjectIds.AshaStreamingVolume)
            {
                throw new PiccoloProtocolCommandException("Unexpected objectId value");
            }

            remainingBytes = (bytes.Count > 4)
                ? bytes.Skip(4)
                : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
