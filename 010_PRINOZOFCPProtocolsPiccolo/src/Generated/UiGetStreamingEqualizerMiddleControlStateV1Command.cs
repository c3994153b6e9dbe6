namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    /// <summary>
    /// Inlcudes all the information regarding GetStreamingEqualizerMiddleControlStateV1
    /// </summary>
    internal class UiGetStreamingEqualizerMiddleControlStateV1Command : IUiGetStreamingEqualizerMiddleControlStateV1Command, IIsSupportedCommand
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
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.StreamingEqualizerMiddleControl;

        /// <summary>
        /// Gets the capability index (bit).
        /// </summary>
        public const int CapabilityBitIndex = 15;

        /// <summary>
        /// This field is never assigned in the shown code, so the command is always built with its
        /// default value of false.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Gets a value indicating whether the command is supported by the HI device.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UiGetStreamingEqualizerMiddleControlStateV1Command"/> class.
        /// </summary>
        /// <param name="commandProcessor">Command processor.</param>
        /// <param name="capabilities">Device capabilities.</param>
        /// <param name="logger">Diagnostics logger.</param>
        public UiGetStreamingEqualizerMiddleControlStateV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;

            // Support is fixed at construction time from the capability set. A later change to
            // that set does not affect this instance.
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Returns a task that will execute this command.
        /// </summary>
        /// <returns>Task representing the command.</returns>
        public System.Threading.Tasks.Task<IUiGetStreamingEqualizerMiddleControlStateV1Response> GetStreamingEqualizerMiddleControlStateAsync()
        {
            // CreateCommand throws PiccoloProtocolCommandException when the capability is missing,
            // so this method throws synchronously and does not return a faulted task.
            var command = this.CreateCommand();

            _logger?.Debug("Executing UiGetStreamingEqualizerMiddleControlStateV1()");

            // create and execute command
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// This instance wrapper lets the command pass its own logger to the static decoder.
        /// </summary>
        private IUiGetStreamingEqualizerMiddleControlStateV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        /// <summary>
        /// Decodes the Aid response for <see cref="UiGetStreamingEqualizerMiddleControlStateV1Command"/> command.
        /// <remarks>
        /// This method shall not be called on UiGetStreamingEqualizerMiddleControlStateV1Command class.
        /// It must be called when the system knows that there was a call to UiGetStreamingEqualizerMiddleControlStateV1Command
        /// and it is about to receive a response.
        /// </remarks>
        /// </summary>
        /// <param name="responseFromAid">Bytes sent from the Aid to decode.</param>
        /// <param name="remainingBytes">Bytes that were not used during decode.</param>
        /// <param name="logger">Logger to receive the decode debug messages.</param>
        /// <returns>Response object.</returns>
        public static IUiGetStreamingEqualizerMiddleControlStateV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // Parsing and the remaining-byte split are delegated to the response constructor,
            // which throws on short data.
            var response = new UiGetStreamingEqualizerMiddleControlStateV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        /// <summary>
        /// Creates an command object to execute the command in an execution engine.
        /// </summary>
        /// <returns>Command object to be executed.</returns>
        public IPiccoloCommand<IUiGetStreamingEqualizerMiddleControlStateV1Response> CreateCommand()
        {
            if (!IsSupported)
            {
                // This is the single gate for unsupported devices, and both execution paths pass
                // through it.
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug("Creating UiGetStreamingEqualizerMiddleControlStateV1()");

            // The service id is cast to PiccoloServiceType, so the value 2 must match a member of
            // that enum.
            return new ExtendedPacketizationPiccoloCommand<IUiGetStreamingEqualizerMiddleControlStateV1Response>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Converts the command into the byte array that should be sent to the Aid.
        /// </summary>
        /// <returns>Byte array.</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The request is 4 bytes long: cmdId 18, subcmdId 9, then a two-byte big-endian object
            // id.
            var result = new List<byte>()
            {
                CmdId,
                SubcmdId,
            };
            // The literal 20 is the object id on the wire. It is written directly instead of being
            // taken from ObjectId, so it has to be kept in step with that property by hand.
            result.AddRange(20.ToBigEndianBytes(2));
            return result;
        }

        /// <summary>
        /// Validates the byte array starts with the corresponding DataId values for this command.
        /// </summary>
        /// <param name="bytes">Bytes to validate for the current command.</param>
        /// <param name="remainingBytes">Bytes that were not used during decode.</param>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // No length check is made before indexing, so input shorter than 4 bytes fails with an
            // index or range exception and not with PiccoloProtocolCommandException.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // This check must match the 20 written by ToBytes, so the request bytes round-trip
            // through this method.
            if (bytes.GetUInt16(2) != 20)
            {
                throw new PiccoloProtocolCommandException("Unexpected objectId value");
            }

            // The fixed 4-byte header is consumed, and any bytes after it are returned for the
            // next parser.
            remainingBytes = bytes.Count > 4 ? bytes.Skip(4) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
