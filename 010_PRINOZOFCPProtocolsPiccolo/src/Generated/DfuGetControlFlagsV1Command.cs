using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <inheritdoc cref="IDfuGetControlFlagsV1Command" />
    internal class DfuGetControlFlagsV1Command: IDfuGetControlFlagsV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// This is never assigned, so it is always false for commands built here.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;

        /// <summary>
        /// Capability bit index for the DfuGetControlFlagsV1Command.
        /// </summary>
        public const int CapabilityBitIndex = 3;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public bool IsSupported { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DfuGetControlFlagsV1Command" /> class.
        /// </summary>
        /// <param name="commandProcessor">The command processor that will execute the command.</param>
        /// <param name="capabilities">The set of capabilities supported by this instance of the AID.</param>
        /// <param name="logger">A logger for tracing.</param>
        public DfuGetControlFlagsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities,
                                           ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // The capability set is consulted once, at construction.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <inheritdoc />
        public Task<IDfuGetControlFlagsV1Response> GetControlFlagsAsync()
        {
            // Building the command first means an unsupported capability throws before any log
            // line or execution.
            var command = CreateCommand();
            _logger?.Debug("Executing DfuGetControlFlagsV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        /// <summary>
        /// This matches the decoder delegate that the command expects, and binds the instance
        /// logger to the static decoder.
        /// </summary>
        private IDfuGetControlFlagsV1Response ResponseDecoder(ArraySegment<byte> responseFromAid,
                                              out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }
        
        /// <summary>
        /// Decodes the AID response as an <see cref="DfuGetControlFlagsV1Command" />.
        /// </summary>
        /// <param name="responseFromAid">The <see cref="DfuGetControlFlagsV1Command" /> response from AID.</param>
        /// <param name="remainingBytes">The response from AID has a final status byte indicating success.</param>
        /// <param name="logger">An optional logger created by the caller.</param>
        /// <returns><see cref="IDfuGetControlFlagsV1Response" /></returns>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        public static IDfuGetControlFlagsV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, 
                                                                  out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // The response constructor does the parsing and may throw ArgumentOutOfRangeException
            // when the device returns too few bytes.
            var response = new DfuGetControlFlagsV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        /// <summary>
        /// Creates a Piccolo command that can be passed to an IPiccoloAsyncCommandProcessor directly or retried using RetryUtility.ExecuteWithRetryAsync.
        /// </summary>
        /// <returns>The command.</returns>
        public IPiccoloCommand<IDfuGetControlFlagsV1Response> CreateCommand()
        {
            // The same guard as the capabilities command, so a command can never be created for an
            // unsupported capability.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug("Creating DfuGetControlFlagsV1()");
            return new ExtendedPacketizationPiccoloCommand<IDfuGetControlFlagsV1Response>((PiccoloServiceType)ServiceId,
                ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Gets the bytes that represent this <see cref="DfuGetControlFlagsV1Command" />.
        /// </summary>
        /// <returns>The list of bytes that represent this <see cref="DfuGetControlFlagsV1Command" />.</returns>
        /// <remarks>
        /// Nothing special about this message.  Command and Subcommand only.
        /// </remarks>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The request carries no arguments. Only the response has a payload.
            var response = new List<byte> { CmdId, SubcmdId };

            return response;
        }

        /// <summary>
        /// Decodes a byte array into the members of an <see cref="DfuGetControlFlagsV1Command" />.
        /// </summary>
        /// <param name="bytes">Bytes representing this <see cref="DfuGetControlFlagsV1Command" />.</param>
        /// <param name="remainingBytes">Remaining bytes after the decode.</param>
        /// <returns>.</returns>
        /// <exception cref="PiccoloProtocolCommandException"></exception>
        /// <remarks>
        /// Nothing special about this message.  Command and Subcommand only.
        /// </remarks>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Bytes after the two-byte header become the remainder. Exactly two bytes gives the
            // shared empty array.
            remainingBytes = bytes.Count > 2
                                 ? bytes.Skip(2)
                                 : PiccoloProtocolExtensions.EmptyByteArray;
        }

        /// <summary>
        /// ServiceId for the DfuGetControlFlagsV1Command.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        
        /// <summary>
        /// CmdId for the DfuGetControlFlagsV1Command.
        /// </summary>
        public static byte CmdId { get; } = 0x1A;
        
        /// <summary>
        /// SubcmdId for the DfuGetControlFlagsV1Command.
        /// </summary>
        public static byte SubcmdId { get; } = 0x03;
    }
}
