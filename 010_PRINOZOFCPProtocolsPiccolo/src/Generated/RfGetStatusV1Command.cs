#nullable enable

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    ///  RF command: RfGetStatusV1 (Get Status) - service ID 2
    /// </summary>
    internal class RfGetStatusV1Command : IRfGetStatusV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Same bytes as RfGetStatusV1cCommand; the two classes differ only in capability bit and
        /// response type.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x13;
        public static byte SubcmdId { get; } = 0x02;

        /// <summary>
        /// Capability bit index for the RfGetStatusV1 command
        /// </summary>
        public const int CapabilityBitIndex = 2;

        /// <summary>
        /// Never assigned, so this command never asks for the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;

        /// <summary>
        /// Implementing class for <see cref="IRfGetStatusV1Command" /> and <see cref="IIsSupportedCommand" />
        /// </summary>
        /// <remarks>The class is not intended to be instantiated directly.  Instead
        /// it is expected that <see cref="PiccoloRfCommands" /> will handle the creation.  This class is generated and must not be
        /// modified </remarks>
        /// <param name="commandProcessor">The Piccolo Command Processor instance</param>
        /// <param name="capabilities">The set of supported capabilities for the connected device</param>
        /// <param name="logger">Logger</param>
        public RfGetStatusV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger) {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is evaluated once here, against capability bit 2.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Gets a value indicating if the command is supported by the connected device.  Use this to determine if a method
        /// call is valid for a given device.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Invoke the RfGetStatusV1 extended Piccolo command, i.e. "RF Get Status (V1)"
        /// </summary>
        /// <returns>The response parsed from the attachment</returns>
        /// <exception cref="PiccoloMessageException">Was unable to parse the AID correctly</exception>
        public Task<IRfGetStatusV1Response> GetStatusAsync() {
            // Throws PiccoloProtocolCommandException before logging when the device does not
            // report bit 2.
            var command = CreateCommand();
            _logger?.Debug($"Executing RfGetStatusV1()");
            return _commandProcessor.ExecuteCommandAsync<IRfGetStatusV1Response>(command);
        }

        /// <summary>
        /// Passed as the decoder delegate so decoded responses use this instance's logger.
        /// </summary>
        private IRfGetStatusV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Parses byte data into an IRfGetStatusV1Response.  This method is useful when processing testdata
        /// emitted by IPiccoloDevice instances that inject the data using
        /// IDataOnlyReceivedEventArgs.InjectReceivedData().
        /// </summary>
        /// <param name="responseFromAid">Bytes to parse into a IRfGetStatusV1Response</param>
        /// <param name="remainingBytes">Array Segment containing any remaining, unparsed bytes</param>
        /// <param name="logger">The ICategorizedLogger logger (optional)</param>
        /// <returns>The decoded response.</returns>
        /// <exception cref="ArgumentOutOfRangeException">The bytes could not be parsed</exception>
        public static IRfGetStatusV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = null) {
            // The response constructor does the parsing and throws on short data.
            var decodedReponse = new RfGetStatusV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {decodedReponse}");
            return decodedReponse;
        }

        /// <summary>
        /// Method for directly creating a IPiccoloCommand for the RfGetStatusV1 Command, RfGetStatusV1
        /// This will embed the command and subcommand appropriately in an ExtendedPacketizationPiccoloCommand, which
        /// can be invoked using IPiccoloCommandProcessor.ExecuteCommand() / IPiccoloCommandProcessor.ExecuteCommandAsync().
        /// </summary>
        /// <remarks>You probably want to call <see cref="GetStatusAsync()" />, this method is useful for handling queuing of
        /// multiple commands, and manipulating retries</remarks>
        /// <returns>a new IPiccoloCommand instance ready for processing</returns>
        public IPiccoloCommand<IRfGetStatusV1Response> CreateCommand() {
            // Guards direct CreateCommand callers as well as GetStatusAsync.
            if (!IsSupported) {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug($"Creating RfGetStatusV1()");
            // The service byte is cast to PiccoloServiceType and the payload is only the command
            // and subcommand bytes.
            return new ExtendedPacketizationPiccoloCommand<IRfGetStatusV1Response>((PiccoloServiceType)ServiceId,
                                                                                   ToBytes(),
                                                                                   _isProgrammingLockRequired,
                                                                                   ResponseDecoder);
        }

        /// <summary>
        /// Converts data passed in by RfGetStatusV1 into a byte array appropriate for command processing by the extended
        /// command processor
        /// </summary>
        /// <returns>a byte array to be used by the extended command processor</returns>
        public static IReadOnlyList<byte> ToBytes() {
            // Prime each of the blocks that may be added as payload with a size reserving space for them

            // First the parameters block(s)
            var bytes = new List<byte>();

            // Add the command parts
            bytes.Add(CmdId);
            // The payload is always the two bytes 0x13 0x02.
            bytes.Add(SubcmdId);

            return bytes;
        }

        /// <summary>
        /// Attempts to convert byte data into parameters as passed into RfGetStatusV1
        /// </summary>
        /// <param name="bytes">Bytes to convert (must be at least 2 bytes)</param>
        /// <remarks>This is primarily useful for command testing</remarks>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            // Verify the cmd and subCmd match, as we are done here if they do not (we don't use any arguments from the command)
            if (bytes.Array![bytes.Offset] != CmdId) {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Raw array indexing; a segment under two bytes is not checked by Count before this
            // read.
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Bytes beyond the two command bytes are returned as remaining, for example five bytes
            // leave three.
            remainingBytes = bytes.Count <= 2 ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip<byte>(2);
        }
    }
}
