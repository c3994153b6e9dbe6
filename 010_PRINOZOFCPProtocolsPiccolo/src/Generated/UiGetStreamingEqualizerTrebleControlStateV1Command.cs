namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    /// <summary>
    /// Inlcudes all the information regarding GetStreamingEqualizerTrebleControlStateV1
    /// </summary>
    internal class UiGetStreamingEqualizerTrebleControlStateV1Command : IUiGetStreamingEqualizerTrebleControlStateV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Gets the Service ID for this command.
        /// </summary>
        public static byte ServiceId { get; } = 2;

        /// <summary>
        /// Gets the CmdId for the command.
        /// </summary>
        public static byte CmdId { get; } = 18;

        /// <summary>
        /// Gets the SubCmdId for the command.
        /// </summary>
        public static byte SubcmdId { get; } = 9;

        /// <summary>
        /// Gets the ObjectId for the command.
        /// </summary>
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.StreamingEqualizerTrebleControl;

        /// <summary>
        /// Gets the capability index (bit).
        /// </summary>
        public const int CapabilityBitIndex = 15;

        /// <summary>
        /// This field is never assigned here, so the programming-lock flag passed on is always
        /// false.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Gets a value indicating whether the command is supported by the HI device.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UiGetStreamingEqualizerTrebleControlStateV1Command"/> class.
        /// </summary>
        /// <param name="commandProcessor">Command processor.</param>
        /// <param name="capabilities">Device capabilities.</param>
        /// <param name="logger">Diagnostics logger.</param>
        public UiGetStreamingEqualizerTrebleControlStateV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;

            // CapabilityBitIndex is 15, the same bit the middle-control command checks, so both
            // commands are supported or unsupported together.
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Returns a task that will execute this command.
        /// </summary>
        /// <returns>Task representing the command.</returns>
        public System.Threading.Tasks.Task<IUiGetStreamingEqualizerTrebleControlStateV1Response> GetStreamingEqualizerTrebleControlStateAsync()
        {
            // CreateCommand throws when the capability is missing, so the exception happens here
            // and is not wrapped in the returned task.
            var command = this.CreateCommand();

            _logger?.Debug("Executing UiGetStreamingEqualizerTrebleControlStateV1()");

            // create and execute command
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// This instance wrapper binds the command's logger to the static decoder.
        /// </summary>
        private IUiGetStreamingEqualizerTrebleControlStateV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        /// <summary>
        /// Decodes the Aid response for <see cref="UiGetStreamingEqualizerTrebleControlStateV1Command"/> command.
        /// <remarks>
        /// This method shall not be called on UiGetStreamingEqualizerTrebleControlStateV1Command class.
        /// It must be called when the system knows that there was a call to UiGetStreamingEqualizerTrebleControlStateV1Command
        /// and it is about to receive a response.
        /// </remarks>
        /// </summary>
        /// <param name="responseFromAid">Bytes sent from the Aid to decode.</param>
        /// <param name="remainingBytes">Bytes that were not used during decode.</param>
        /// <param name="logger">Logger to receive the decode debug messages.</param>
        /// <returns>Response object.</returns>
        public static IUiGetStreamingEqualizerTrebleControlStateV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // The response constructor does the parsing and the remaining-byte split, and it
            // throws on short data.
            var response = new UiGetStreamingEqualizerTrebleControlStateV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        /// <summary>
        /// Creates an command object to execute the command in an execution engine.
        /// </summary>
        /// <returns>Command object to be executed.</returns>
        public IPiccoloCommand<IUiGetStreamingEqualizerTrebleControlStateV1Response> CreateCommand()
        {
            if (!IsSupported)
            {
                // Both execution paths pass through this check before any bytes are built.
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug("Creating UiGetStreamingEqualizerTrebleControlStateV1()");

            // The command carries this instance's ResponseDecoder, so replies are decoded as
            // treble responses.
            return new ExtendedPacketizationPiccoloCommand<IUiGetStreamingEqualizerTrebleControlStateV1Response>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Converts the command into the byte array that should be sent to the Aid.
        /// </summary>
        /// <returns>Byte array.</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The request is 4 bytes long: cmdId 18, subcmdId 9, then object id 21 as two
            // big-endian bytes.
            var result = new List<byte>()
            {
                CmdId,
                SubcmdId,
            };
            // The literal 21 is the wire object id, and it must match the check in FromBytes
            // below.
            result.AddRange(21.ToBigEndianBytes(2));
            return result;
        }

        /// <summary>
        /// Validates the byte array starts with the corresponding DataId values for this command.
        /// </summary>
        /// <param name="bytes">Bytes to validate for the current command.</param>
        /// <param name="remainingBytes">Bytes that were not used during decode.</param>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Input shorter than 4 bytes is indexed without a length check.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // This check mirrors the 21 written by ToBytes, so this method accepts exactly the
            // bytes that method produces.
            if (bytes.GetUInt16(2) != 21)
            {
                throw new PiccoloProtocolCommandException("Unexpected objectId value");
            }

            // The 4-byte header is consumed, and anything after it is returned for the next
            // parser.
            remainingBytes = bytes.Count > 4 ? bytes.Skip(4) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
