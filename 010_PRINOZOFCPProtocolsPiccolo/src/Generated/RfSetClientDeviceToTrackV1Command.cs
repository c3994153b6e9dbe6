namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Client Device to Track
    /// </summary>
    internal class RfSetClientDeviceToTrackV1Command : IRfSetClientDeviceToTrackV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// HasCapability CapabilityBitIndex for the RfSetClientDeviceToTrackV1Command command
        /// </summary>
        public const int CapabilityBitIndex = 34;

        /// <summary>
        /// Unlike the other RF commands here, this one runs without the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Gets a value indicating whether the command is supported by the AID due to the supported capability
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Support is fixed at construction from capability bit 34.
        /// </summary>
        public RfSetClientDeviceToTrackV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            // Determine if we are supported:
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Method SetClientDeviceToTrackAsync to execute the SetClientDeviceToTrackAsync command
        /// </summary>
        /// <returns>Task that the command will execute on</returns>
        public Task<IRfSetClientDeviceToTrackV1BaseResponse> SetClientDeviceToTrackAsync()
        {
            // This throws PiccoloProtocolCommandException before logging if capability 34 is
            // missing.
            IPiccoloCommand<IRfSetClientDeviceToTrackV1BaseResponse> command = this.CreateCommand();

            this._logger?.Debug($"Executing RfSetClientDeviceToTrackV1()");
            
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// This is passed to the command object as its decoder, so it binds this instance's logger
        /// to the static decode.
        /// </summary>
        private IRfSetClientDeviceToTrackV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, this._logger);
        }

        /// <summary>
        /// Method DecodeResponseFromAid to construct a IRfSetClientDeviceToTrackV1BaseResponse object from the raw bytes returned by the AID 
        /// </summary>
        /// <param name="responseFromAid">The array segment (slice of byte array) with the response from the AID which started with Length</param>
        /// <param name="remainingBytes">The left over bytes of the slice</param>
        /// <param name="logger">A logger to output logs to</param>
        public static IRfSetClientDeviceToTrackV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // This assignment is overwritten by the constructor's out parameter. It exists only to
            // satisfy definite assignment.
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            // This throws ArgumentOutOfRangeException when the reply has fewer than 2 bytes, or
            // when its length byte claims more data than is present.
            RfSetClientDeviceToTrackV1BaseResponse result = new RfSetClientDeviceToTrackV1BaseResponse(responseFromAid, out remainingBytes);
            
            // Log if there is a logger:
            if (logger != null)
            {
                // Interpolation calls ToString, which re-parses the bytes into success, failed or
                // default.
                logger.Debug($"Decoded {result}");
            }
            
            return result;
        }
        
        /// <summary>
        /// Method CreateCommand to create the command object without executing it
        /// </summary>
        /// <returns>The command object for the command</returns>
        public IPiccoloCommand<IRfSetClientDeviceToTrackV1BaseResponse> CreateCommand()
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            this._logger?.Debug($"Creating RfSetClientDeviceToTrackV1()");
            
            // The decoder delegate turns the device's reply bytes into the base response.
            return new ExtendedPacketizationPiccoloCommand<IRfSetClientDeviceToTrackV1BaseResponse>((PiccoloServiceType) ServiceId, ToBytes(), this._isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Service Id for the command being: RfSetClientDeviceToTrackV1
        /// </summary>
        public static byte ServiceId { get; } = 2;
        /// <summary>
        /// Command Id for the command being: RfSetClientDeviceToTrackV1
        /// </summary>
        public static byte CmdId { get; } = 19;
        /// <summary>
        /// Sub Command Id for the command being: RfSetClientDeviceToTrackV1
        /// </summary>
        public static byte SubcmdId { get; } = 19;

        /// <summary>
        /// Returns the command bytes to be packetized on send for the RfSetClientDeviceToTrackV1 command
        /// </summary>
        /// <returns>A readonly list of the command bytes</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The command carries no parameters. The payload is only cmdId 19 and subCmdId 19,
            // with no length byte.
            List<byte> result = new List<byte>
            {
                // Service Id is not included in the command itself
                
                // RfSetClientDeviceToTrackV1 constants
                
                // 19 RfSetClientDeviceToTrackV1 cmdIdValue
                19,
                // 19 RfSetClientDeviceToTrackV1 subCmdIdValue
                19,
            };

            return result;
        }

        /// <summary>
        /// Given the bytes from packetized on the return, decode them into RfSetClientDeviceToTrackV1 command
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            
            // This reads index 1 without a bounds check, so it needs a segment of at least 2
            // bytes.
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            
            // Examine RemainingBytes for Any unused bytes:
            if (bytes.Count > 2)
            {
                // Exactly 2 bytes belong to the command, and anything after them is handed back.
                remainingBytes = bytes.Skip(2);
            }
            else
            {
                remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            }
        }
 
    }
}
