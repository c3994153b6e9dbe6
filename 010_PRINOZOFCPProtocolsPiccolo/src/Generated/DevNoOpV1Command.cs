using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    // Dev No-op (V1)
    internal class DevNoOpV1Command : IDevNoOpV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// The expected capabilityBitIndex for this command to be supported by the connected peer
        /// </summary>
        public const int CapabilityBitIndex = 0;
        
        /// <summary> ServiceId for the command </summary>
        public static byte ServiceId { get; } = 2;
        
        /// <summary> CmdId for the command </summary>
        public static byte CmdId { get; } = 0;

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
        /// Creates an instance of the Dev No-op (V1) command
        /// </summary>
        /// <param name="commandProcessor">The command processor that exchanges the command and response with the AID</param>
        /// <param name="capabilities">The set of available capabilities from the connected peer</param>
        /// <param name="logger">(Optional) A logger instance to log rich details from the implementation</param>
        public DevNoOpV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, Common.Logging.ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Capability index 0 must be present; otherwise CreateCommand always throws.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        
        /// <summary>
        /// Dev No-op (V1) <para />
        /// Dev service no op test function
        /// </summary>
        /// <returns>The command success or failure response</returns>
        public Task NoOpAsync()
        {
            // CreateCommand throws first if the command is unsupported.
            var cmd = CreateCommand();
            _logger?.Debug($"Executing DevNoOpV1()");
            // The returned task completes when the processor finishes the exchange; there is no
            // payload to decode.
            return _commandProcessor.ExecuteCommandAsync(cmd);
        }
        
        /// <summary>
        /// Creates but does not execute a DevNoOpV1 instance
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException($"Command not supported");
            _logger?.Debug($"Creating DevNoOpV1()");
            // Uses the null-response command type, so no decoder is supplied.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                (PiccoloServiceType)ServiceId,
                ToBytes(),
                _isProgrammingLockRequired
            );
        }

        /// <summary> Serialize the command to a byte array </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The request is just the command ID byte.
            return new List<byte> {CmdId};
        }

        /// <summary> Deserialize the command from a byte array </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Requires at least one byte; the rest is returned as remaining.
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            remainingBytes = bytes.Count > 1 ? bytes.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
