using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// There is either not enough show stat data for this command (1a), or we have history and this command is ignored (1b).
    /// </summary>
    internal class RfGetStatusV1aCommand : IRfGetStatusV1aCommand, IIsSupportedCommand
    {
        /// <summary>
        /// Capability index 73; V1b uses the same ids with index 74 and decodes one extra flag.
        /// </summary>
        public const int CapabilityBitIndex = 73;
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 19;
        public static byte SubcmdId { get; } = 2;

        /// <summary>
        /// Never assigned, so it stays false.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        /// <summary>
        /// ctor.
        /// </summary>
        public RfGetStatusV1aCommand(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is decided once here, from the set given at construction.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Sends Request a status command to the accessory
        /// </summary>
        /// <exception cref="PiccoloProtocolCommandException">
        /// Thrown if command not supported in current session, if the command is attempted to be used in an inappropriate mode (typically requires App or Boot mode) or if an unexpected response is received
        /// </exception>
        /// <exception cref="PiccoloMissingResponseException">
        /// Thrown if command response not received
        /// </exception>
        public Task<IRfGetStatusV1aResponse> GetStatusAsync()
        {
            // Built before logging so an unsupported command throws without a log line.
            var command = CreateCommand();
            _logger?.Debug("Executing RfGetStatusV1a()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Decodes the response from aid bytes to C# Object.
        /// </summary>
        private IRfGetStatusV1aResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Static entry for decoding without an instance; the logger is optional.
        /// </summary>
        public static IRfGetStatusV1aResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new RfGetStatusV1aResponse(responseFromAid, out remainingBytes);
            if (logger != null)
            {
                logger.Debug($"Decoded {response}");
            }
            return response;
        }

        /// <summary>
        /// Creates the PiccoloCommand used to send to the AID.
        /// </summary>
        public IPiccoloCommand<IRfGetStatusV1aResponse> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating RfGetStatusV1a()");

            // Only the two id bytes go in the payload; service 2 is passed as the type.
            return new ExtendedPacketizationPiccoloCommand<IRfGetStatusV1aResponse>(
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
            // Request bytes are always 19 then 2.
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
            // Indexes two bytes without a count check.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Leaves trailing bytes for the next parser.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
