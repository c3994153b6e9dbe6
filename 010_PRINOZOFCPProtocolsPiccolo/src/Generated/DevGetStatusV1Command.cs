using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    // Dev Get Status (V1)
    internal class DevGetStatusV1Command : IDevGetStatusV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// The expected capabilityBitIndex for this command to be supported by the connected peer
        /// </summary>
        public const int CapabilityBitIndex = 2;
        
        /// <summary> ServiceId for the command </summary>
        public static byte ServiceId { get; } = 2;
        
        /// <summary> CmdId for the command </summary>
        public static byte CmdId { get; } = 2;

        /// <summary>
        /// Is the command availble to invoke by the connected peer
        /// </summary>
        public bool IsSupported { get; }
        
        /// <summary>
        /// Passed to every created command, and nothing in this class assigns it after
        /// construction.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly Common.Logging.ICategorizedLogger _logger;

        /// <summary>
        /// Creates an instance of the Dev Get Status (V1) command
        /// </summary>
        /// <param name="commandProcessor">The command processor that exchanges the command and response with the AID</param>
        /// <param name="capabilities">The set of available capabilities from the connected peer</param>
        /// <param name="logger">(Optional) A logger instance to log rich details from the implementation</param>
        public DevGetStatusV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, Common.Logging.ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Capability index 2 must be present in the peer's set; otherwise CreateCommand always
            // throws.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Dev Get Status (V1) <para />
        /// Polls the status of the device.
        /// </summary>
        /// <returns>Status of the connected AID</returns>
        public Task<IDevGetStatusV1Response> GetStatusAsync()
        {
            // CreateCommand throws before any logging or I/O if the command is unsupported.
            var cmd = CreateCommand();
            _logger?.Debug($"Executing DevGetStatusV1()");
            return _commandProcessor.ExecuteCommandAsync(cmd);
        }
        
        /// <summary>
        /// Instance wrapper so the decoder passed to the command uses this instance's logger.
        /// </summary>
        private IDevGetStatusV1Response ResponseDecoder(ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary> Decode a byte array response into a response type response argument </summary>
        /// <param name="responseFromAid">A byte array representing the response of one command request</param>
        /// <param name="remainingBytes">Bytes remaining in the response after deserializing all response arguments</param>
        /// <param name="logger">(Optional) A logger instance to log rich details from the implementation</param>
        public static IDevGetStatusV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, Common.Logging.ICategorizedLogger logger = null)
        {
            // Decoding and bounds checks happen in the response constructor, so malformed data
            // throws here.
            var resp = new DevGetStatusV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {resp}");
            return resp;
        }

        /// <summary>
        /// Creates but does not execute a DevGetStatusV1 instance
        /// </summary>
        public IPiccoloCommand<IDevGetStatusV1Response> CreateCommand()
        {
            // Checked on every creation, so an unsupported command is never queued.
            if (!IsSupported)
                throw new PiccoloProtocolCommandException($"Command not supported");
            _logger?.Debug($"Creating DevGetStatusV1()");
            return new ExtendedPacketizationPiccoloCommand<IDevGetStatusV1Response>(
                (PiccoloServiceType)ServiceId,
                ToBytes(),
                _isProgrammingLockRequired,
                ResponseDecoder
            );
        }

        /// <summary> Serialize the command to a byte array </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The request is only the command ID byte; it carries no arguments.
            return new List<byte> {CmdId};
        }

        /// <summary> Deserialize the command from a byte array </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The input must hold at least one byte; anything after the command ID is returned as
            // remaining.
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            remainingBytes = bytes.Count > 1 ? bytes.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
