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
    internal class RfGetStatusV1bCommand : IRfGetStatusV1bCommand, IIsSupportedCommand
    {
        /// <summary>
        /// Capability index 74, distinct from V1a's 73 although the ids match.
        /// </summary>
        public const int CapabilityBitIndex = 74;
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 19;
        public static byte SubcmdId { get; } = 2;

        /// <summary>
        /// Never set, so it is always false.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        /// <summary>
        /// ctor.
        /// </summary>
        public RfGetStatusV1bCommand(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Evaluated once at construction.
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
        public Task<IRfGetStatusV1bResponse> GetStatusAsync()
        {
            // Throws before logging if unsupported.
            var command = CreateCommand();
            _logger?.Debug("Executing RfGetStatusV1b()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Decodes the response from aid bytes to C# Object.
        /// </summary>
        private IRfGetStatusV1bResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Decodes without a command instance; a null logger skips the log line.
        /// </summary>
        public static IRfGetStatusV1bResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new RfGetStatusV1bResponse(responseFromAid, out remainingBytes);
            if (logger != null)
            {
                logger.Debug($"Decoded {response}");
            }
            return response;
        }

        /// <summary>
        /// Creates the PiccoloCommand used to send to the AID.
        /// </summary>
        public IPiccoloCommand<IRfGetStatusV1bResponse> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating RfGetStatusV1b()");

            // Service 2 is the type; the payload is the two id bytes.
            return new ExtendedPacketizationPiccoloCommand<IRfGetStatusV1bResponse>(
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
            // Request bytes are always 19 then 2, the same as V1a.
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
            // No count check precedes these two reads.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Anything after the two ids is returned as the remainder.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
