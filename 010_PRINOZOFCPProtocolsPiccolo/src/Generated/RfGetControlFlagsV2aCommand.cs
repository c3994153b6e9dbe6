using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Request a command to get the control flags that the AID is currently configured to use.
    /// </summary>
    internal class RfGetControlFlagsV2aCommand : IRfGetControlFlagsV2aCommand, IIsSupportedCommand
    {
        /// <summary>
        /// Capability index 72 gates this command; the V2 variant sends the same service, command
        /// and subcommand bytes but is gated by index 68 instead.
        /// </summary>
        public const int CapabilityBitIndex = 72;
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 19;
        public static byte SubcmdId { get; } = 3;

        /// <summary>
        /// Never assigned, so every command built here goes out with the default value false.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        /// <summary>
        /// ctor.
        /// </summary>
        public RfGetControlFlagsV2aCommand(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is fixed at construction from the capability set passed in, so a capability
            // change later in the session needs a new instance.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Sends Request an Control Flags command to the accessory
        /// </summary>
        /// <exception cref="PiccoloProtocolCommandException">
        /// Thrown if command not supported in current session, if the command is attempted to be used in an inappropriate mode (typically requires App or Boot mode) or if an unexpected response is received
        /// </exception>
        /// <exception cref="PiccoloMissingResponseException">
        /// Thrown if command response not received
        /// </exception>
        public Task<IRfGetControlFlagsV2aResponse> GetControlFlagsAsync()
        {
            // CreateCommand runs first so an unsupported command throws synchronously, before
            // anything is logged or handed to the processor.
            var command = CreateCommand();
            _logger?.Debug("Executing RfGetControlFlagsV2a()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Decodes the response from aid bytes to C# Object.
        /// </summary>
        private IRfGetControlFlagsV2aResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // Instance wrapper passed to the command as its decoder so decoding logs through this
            // command's logger.
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Static so callers can decode a response without a command instance; with a null logger
        /// nothing is logged.
        /// </summary>
        public static IRfGetControlFlagsV2aResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new RfGetControlFlagsV2aResponse(responseFromAid, out remainingBytes);
            if (logger != null)
            {
                logger.Debug($"Decoded {response}");
            }
            return response;
        }

        /// <summary>
        /// Creates the PiccoloCommand used to send to the AID.
        /// </summary>
        public IPiccoloCommand<IRfGetControlFlagsV2aResponse> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating RfGetControlFlagsV2a()");

            // The payload is only the two id bytes; the service id travels separately as the
            // command's service type.
            return new ExtendedPacketizationPiccoloCommand<IRfGetControlFlagsV2aResponse>(
                (PiccoloServiceType)ServiceId,
                ToBytes(),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }

        /// <summary>
        /// Converts to byte list.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            // Request payload is always exactly two bytes: command id 19 then subcommand 3.
            return new List<byte>
            {
                CmdId, SubcmdId
            };
        }

        /// <summary>
        /// Converts from byte list
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Requires at least two readable bytes at Offset; the count is not checked before
            // indexing.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Anything after the two id bytes is handed back, so several frames can be parsed from
            // one buffer.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
