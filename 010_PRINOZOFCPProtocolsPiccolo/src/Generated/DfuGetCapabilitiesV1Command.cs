using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <inheritdoc cref="IDfuGetCapabilitiesV1Command" />
    internal class DfuGetCapabilitiesV1Command: IDfuGetCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// This is never assigned, so it stays false and every command built here is created
        /// without requiring the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;

        /// <summary>
        /// Capability bit index for the DfuGetCapabilitiesV1Command.
        /// </summary>
        public const int CapabilityBitIndex = 1;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public bool IsSupported { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DfuGetCapabilitiesV1Command" /> class.
        /// </summary>
        /// <param name="commandProcessor">The command processor that will execute the command.</param>
        /// <param name="capabilities">The set of capabilities supported by this instance of the AID.</param>
        /// <param name="logger">A logger for tracing.</param>
        public DfuGetCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities,
                                           ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Support is fixed when the object is built from the capability set passed in. A later
            // change to that set does not update IsSupported.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <inheritdoc />
        public Task<ISet<int>> GetCapabilitiesAsync()
        {
            // CreateCommand throws before anything is sent when the capability is absent, so
            // unsupported calls never reach the processor.
            var command = CreateCommand();
            _logger?.Debug("Executing DfuGetCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Creates a Piccolo command that can be passed to an IPiccoloAsyncCommandProcessor directly or retried using RetryUtility.ExecuteWithRetryAsync.
        /// </summary>
        /// <returns>The command.</returns>
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            // Checking here also covers callers that build the command for retrying instead of
            // going through GetCapabilitiesAsync.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug("Creating DfuGetCapabilitiesV1()");
            // This command uses the set-of-ints command type, so no response decoder is passed,
            // unlike the control flags command.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId,
                                                                             ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Gets the bytes that represent this <see cref="DfuGetCapabilitiesV1Command" />.
        /// </summary>
        /// <returns>The list of bytes that represent this <see cref="DfuGetCapabilitiesV1Command" />.</returns>
        /// <remarks>
        /// Nothing special about this message.  Command and Subcommand only.
        /// </remarks>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The request is just the command and subcommand bytes, with no length byte and no
            // payload.
            var response = new List<byte> { CmdId, SubcmdId };

            return response;
        }

        /// <summary>
        /// Decodes a byte array into the members of an <see cref="DfuGetCapabilitiesV1Command" />.
        /// </summary>
        /// <param name="bytes">Bytes representing this <see cref="DfuGetCapabilitiesV1Command" />.</param>
        /// <param name="remainingBytes">Remaining bytes after the decode.</param>
        /// <returns>.</returns>
        /// <exception cref="PiccoloProtocolCommandException"></exception>
        /// <remarks>
        /// Nothing special about this message.  Command and Subcommand only.
        /// </remarks>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // This reads through the segment's underlying array at its offset. A segment shorter
            // than two bytes fails on the index, not with a protocol exception.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Anything after the two header bytes is handed back as remaining. Exactly two bytes
            // yields the shared empty array.
            remainingBytes = bytes.Count > 2
                                 ? bytes.Skip(2)
                                 : PiccoloProtocolExtensions.EmptyByteArray;
        }

        /// <summary>
        /// ServiceId for the DfuGetCapabilitiesV1Command.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        
        /// <summary>
        /// CmdId for the DfuGetCapabilitiesV1Command.
        /// </summary>
        public static byte CmdId { get; } = 0x1A;
        
        /// <summary>
        /// SubcmdId for the DfuGetCapabilitiesV1Command.
        /// </summary>
        public static byte SubcmdId { get; } = 0x01;
    }
}
