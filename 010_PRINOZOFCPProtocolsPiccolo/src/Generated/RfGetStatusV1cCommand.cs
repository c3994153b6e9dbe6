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
    ///  RF command: RfGetStatusV1c (Get Status) - service ID 2
    /// </summary>
    internal class RfGetStatusV1cCommand : IRfGetStatusV1cCommand, IIsSupportedCommand
    {
        /// <summary>
        /// Service, command and subcommand bytes are shared with RfGetStatusV1Command; only the
        /// capability bit differs, so both send identical bytes on the wire.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x13;
        public static byte SubcmdId { get; } = 0x02;

        /// <summary>
        /// Capability bit index for the RfGetStatusV1c command
        /// </summary>
        public const int CapabilityBitIndex = 75;

        /// <summary>
        /// Never assigned, so it stays false and this command is created without requiring the
        /// programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;

        /// <summary>
        /// Implementing class for <see cref="IRfGetStatusV1cCommand" /> and <see cref="IIsSupportedCommand" />
        /// </summary>
        /// <remarks>The class is not intended to be instantiated directly.  Instead
        /// it is expected that <see cref="PiccoloRfCommands" /> will handle the creation.  This class is generated and must not be
        /// modified </remarks>
        /// <param name="commandProcessor">The Piccolo Command Processor instance</param>
        /// <param name="capabilities">The set of supported capabilities for the connected device</param>
        /// <param name="logger">Logger</param>
        public RfGetStatusV1cCommand(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger) {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is fixed at construction; a later change to the capabilities set does not
            // update IsSupported.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Gets a value indicating if the command is supported by the connected device.  Use this to determine if a method
        /// call is valid for a given device.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Invoke the RfGetStatusV1c extended Piccolo command, i.e. "RF Get Status (V1c)"
        /// </summary>
        /// <returns>The response parsed from the attachment</returns>
        /// <exception cref="PiccoloMessageException">Was unable to parse the AID correctly</exception>
        public Task<IRfGetStatusV1cResponse> GetStatusAsync() {
            // CreateCommand throws before anything is logged or sent when the device lacks
            // capability bit 75.
            var command = CreateCommand();
            _logger?.Debug($"Executing RfGetStatusV1c()");
            return _commandProcessor.ExecuteCommandAsync<IRfGetStatusV1cResponse>(command);
        }

        /// <summary>
        /// Bound as the decoder delegate so responses are logged through this instance's logger.
        /// </summary>
        private IRfGetStatusV1cResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Parses byte data into an IRfGetStatusV1cResponse.  This method is useful when processing testdata
        /// emitted by IPiccoloDevice instances that inject the data using
        /// IDataOnlyReceivedEventArgs.InjectReceivedData().
        /// </summary>
        /// <param name="responseFromAid">Bytes to parse into a IRfGetStatusV1cResponse</param>
        /// <param name="remainingBytes">Array Segment containing any remaining, unparsed bytes</param>
        /// <param name="logger">The ICategorizedLogger logger (optional)</param>
        /// <returns>The decoded response.</returns>
        /// <exception cref="ArgumentOutOfRangeException">The bytes could not be parsed</exception>
        public static IRfGetStatusV1cResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = null) {
            // Parsing happens in the response constructor, so malformed data throws
            // ArgumentOutOfRangeException from here.
            var decodedReponse = new RfGetStatusV1cResponse(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {decodedReponse}");
            return decodedReponse;
        }

        /// <summary>
        /// Method for directly creating a IPiccoloCommand for the RfGetStatusV1c Command, RfGetStatusV1c
        /// This will embed the command and subcommand appropriately in an ExtendedPacketizationPiccoloCommand, which
        /// can be invoked using IPiccoloCommandProcessor.ExecuteCommand() / IPiccoloCommandProcessor.ExecuteCommandAsync().
        /// </summary>
        /// <remarks>You probably want to call <see cref="GetStatusAsync()" />, this method is useful for handling queuing of
        /// multiple commands, and manipulating retries</remarks>
        /// <returns>a new IPiccoloCommand instance ready for processing</returns>
        public IPiccoloCommand<IRfGetStatusV1cResponse> CreateCommand() {
            // Checked on every creation, so callers using CreateCommand directly get the same
            // guard as GetStatusAsync.
            if (!IsSupported) {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug($"Creating RfGetStatusV1c()");
            // The service byte is cast straight to PiccoloServiceType; the payload is just the two
            // command bytes.
            return new ExtendedPacketizationPiccoloCommand<IRfGetStatusV1cResponse>((PiccoloServiceType)ServiceId,
                                                                                   ToBytes(),
                                                                                   _isProgrammingLockRequired,
                                                                                   ResponseDecoder);
        }

        /// <summary>
        /// Converts data passed in by RfGetStatusV1c into a byte array appropriate for command processing by the extended
        /// command processor
        /// </summary>
        /// <returns>a byte array to be used by the extended command processor</returns>
        public static IReadOnlyList<byte> ToBytes() {
            // Prime each of the blocks that may be added as payload with a size reserving space for them

            // First the parameters block(s)
            var bytes = new List<byte>();

            // Add the command parts
            bytes.Add(CmdId);
            // The payload is always exactly two bytes, CmdId then SubcmdId, for example 0x13 0x02.
            bytes.Add(SubcmdId);

            return bytes;
        }

        /// <summary>
        /// Attempts to convert byte data into parameters as passed into RfGetStatusV1c
        /// </summary>
        /// <param name="bytes">Bytes to convert (must be at least 2 bytes)</param>
        /// <remarks>This is primarily useful for command testing</remarks>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            // Verify the cmd and subCmd match, as we are done here if they do not (we don't use any arguments from the command)
            if (bytes.Array![bytes.Offset] != CmdId) {
                // Only the first two bytes are checked; there are no arguments to read after them.
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Indexes the array directly, so a segment shorter than two bytes can read past its
            // end or throw IndexOutOfRangeException.
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Any bytes after the two command bytes are passed back untouched, for example four
            // input bytes leave two.
            remainingBytes = bytes.Count <= 2 ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip<byte>(2);
        }
    }
}
