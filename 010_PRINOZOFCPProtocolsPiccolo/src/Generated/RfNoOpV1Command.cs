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
    ///  RF command: RfNoOpV1 (No Operation) - service ID 2
    /// </summary>
    internal class RfNoOpV1Command : IRfNoOpV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Subcommand 0x00 on the shared RF command 0x13.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x13;
        public static byte SubcmdId { get; } = 0x00;

        /// <summary>
        /// Capability bit index for the RfNoOpV1 command
        /// </summary>
        public const int CapabilityBitIndex = 0;

        /// <summary>
        /// Never assigned, so the no-op never requires the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;

        /// <summary>
        /// Implementing class for <see cref="IRfNoOpV1Command" /> and <see cref="IIsSupportedCommand" />
        /// </summary>
        /// <remarks>The class is not intended to be instantiated directly.  Instead
        /// it is expected that <see cref="PiccoloRfCommands" /> will handle the creation.  This class is generated and must not be
        /// modified </remarks>
        /// <param name="commandProcessor">The Piccolo Command Processor instance</param>
        /// <param name="capabilities">The set of supported capabilities for the connected device</param>
        /// <param name="logger">Logger</param>
        public RfNoOpV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger) {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Fixed at construction from capability bit 0.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Gets a value indicating if the command is supported by the connected device.  Use this to determine if a method
        /// call is valid for a given device.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Invoke the RfNoOpV1 extended Piccolo command, i.e. "No Operation"
        /// </summary>
        /// <exception cref="PiccoloFcpTimeoutException">Command timeout elapsed without a valid response</exception>
        /// <exception cref="PiccoloProtocolCommandException">Exception in command execution (command error code)</exception>
        public Task NoOpAsync() {
            // CreateCommand throws when capability bit 0 is absent.
            var command = CreateCommand();
            _logger?.Debug($"Executing RfNoOpV1()");
            // The response carries no data, so only completion or an error is surfaced.
            return _commandProcessor.ExecuteCommandAsync<INullResponse>(command);
        }

        /// <summary>
        /// Method for directly creating a IPiccoloCommand for the RfNoOpV1 Command, "No Operation"
        /// This will embed the command and subcommand appropriately in an ExtendedPacketizationPiccoloCommand, which
        /// can be invoked using IPiccoloCommandProcessor.ExecuteCommand() / IPiccoloCommandProcessor.ExecuteCommandAsync().
        /// </summary>
        /// <remarks>You probably want to call <see cref="NoOpAsync()" />, this method is useful for handling queuing of
        /// multiple commands, and manipulating retries</remarks>
        /// <returns>a new IPiccoloCommand instance ready for processing</returns>
        public IPiccoloCommand<INullResponse> CreateCommand() {
            // Guards callers who build the command directly.
            if (!IsSupported) {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug($"Creating RfNoOpV1()");
            // The payload is just the two command bytes.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId,
                                                                           ToBytes(),
                                                                           _isProgrammingLockRequired);
        }

        /// <summary>
        /// Converts data passed in by RfNoOpV1 into a byte array appropriate for command processing by the extended
        /// command processor
        /// </summary>
        /// <returns>a byte array to be used by the extended command processor</returns>
        public static IReadOnlyList<byte> ToBytes() {
            // Prime each of the blocks that may be added as payload with a size reserving space for them

            // First the parameters block(s)
            var bytes = new List<byte>();

            // Add the command parts
            bytes.Add(CmdId);
            // Always produces 13 00.
            bytes.Add(SubcmdId);

            return bytes;
        }

        /// <summary>
        /// Attempts to convert byte data into parameters as passed into RfNoOpV1
        /// </summary>
        /// <param name="bytes">Bytes to convert (must be at least 2 bytes)</param>
        /// <remarks>This is primarily useful for command testing</remarks>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            // Verify the cmd and subCmd match, as we are done here if they do not (we don't use any arguments from the command)
            if (bytes.Array![bytes.Offset] != CmdId) {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // The second byte is read without checking Count first.
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Anything after the two bytes is handed back as remaining.
            remainingBytes = bytes.Count <= 2 ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip<byte>(2);
        }
    }
}
