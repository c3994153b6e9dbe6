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
    internal class RfGetControlFlagsV2Command : IRfGetControlFlagsV2Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability index 68; shares its ids with the V2a command, which uses index 72.
        /// </summary>
        public const int CapabilityBitIndex = 68;
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 19;
        public static byte SubcmdId { get; } = 3;

        /// <summary>
        /// Never assigned, so it is always false.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        /// <summary>
        /// ctor.
        /// </summary>
        public RfGetControlFlagsV2Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Evaluated once, so support does not follow later changes to the capability set.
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
        public Task<IRfGetControlFlagsV2Response> GetControlFlagsAsync()
        {
            // Throws before logging when the capability is absent.
            var command = CreateCommand();
            _logger?.Debug("Executing RfGetControlFlagsV2()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Decodes the response from aid bytes to C# Object.
        /// </summary>
        private IRfGetControlFlagsV2Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // Binds this instance's logger into the static decoder.
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Usable without a command instance; a null logger suppresses the debug line.
        /// </summary>
        public static IRfGetControlFlagsV2Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new RfGetControlFlagsV2Response(responseFromAid, out remainingBytes);
            if (logger != null)
            {
                logger.Debug($"Decoded {response}");
            }
            return response;
        }

        /// <summary>
        /// Creates the PiccoloCommand used to send to the AID.
        /// </summary>
        public IPiccoloCommand<IRfGetControlFlagsV2Response> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating RfGetControlFlagsV2()");

            // Service 2 goes as the service type; the payload holds only the command and
            // subcommand bytes.
            return new ExtendedPacketizationPiccoloCommand<IRfGetControlFlagsV2Response>(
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
            // Request is always the two bytes 19, 3.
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
            // Assumes at least two bytes at Offset; a shorter segment fails on indexing, not with
            // a protocol exception.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Returns whatever follows the two id bytes for the next parser.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
