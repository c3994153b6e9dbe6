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
    ///  RF command: RfPhy2MbpsEnableV1 (2Mbps Enable) - service ID 2
    /// </summary>
    internal class RfPhy2MbpsEnableV1Command : IRfPhy2MbpsEnableV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// The property is named SubCmdId here, unlike SubcmdId in the other RF commands.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x13;
        /// <summary>
        /// Subcommand 0x0D on the shared RF command 0x13.
        /// </summary>
        public static byte SubCmdId { get; } = 0x0D;

        /// <summary>
        /// Capability bit index for the RfPhy2MbpsEnableV1 command
        /// </summary>
        public const int CapabilityBitIndex = 28;

        /// <summary>
        /// Command specific TestId - Phy2MbpsEnable
        /// </summary>
        public static RfTestIds TestCommandId { get; } = RfTestIds.Phy2MbpsEnable;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;
        /// <summary>
        /// Always requires the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;

        /// <summary>
        /// Implementing class for <see cref="IRfPhy2MbpsEnableV1Command" /> and <see cref="IIsSupportedCommand" />
        /// </summary>
        /// <remarks>The class is not intended to be instantiated directly.  Instead
        /// it is expected that <see cref="PiccoloRfCommands" /> will handle the creation.  This class is generated and must not be
        /// modified </remarks>
        /// <param name="commandProcessor">The Piccolo Command Processor instance</param>
        /// <param name="capabilities">The set of supported capabilities for the connected device</param>
        /// <param name="logger">Logger</param>
        public RfPhy2MbpsEnableV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger) {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Evaluated once, against capability bit 28.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Gets a value indicating if the command is supported by the connected device.  Use this to determine if a method
        /// call is valid for a given device.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Invoke the RfPhy2MbpsEnableV1 extended Piccolo command, i.e. "2Mbps Enable"
        /// </summary>
        /// <exception cref="PiccoloFcpTimeoutException">Command timeout elapsed without a valid response</exception>
        /// <exception cref="PiccoloProtocolCommandException">Exception in command execution (command error code)</exception>
        public Task Phy2MbpsEnableAsync(byte enable) {
            // Any byte value is forwarded unchanged, because no range check is applied to enable.
            var command = CreateCommand(enable);
            _logger?.Debug($"Executing RfPhy2MbpsEnableV1(enable: {enable})");
            return _commandProcessor.ExecuteCommandAsync<INullResponse>(command);
        }

        /// <summary>
        /// Method for directly creating a IPiccoloCommand for the RfPhy2MbpsEnableV1 Command, "2Mbps Enable"
        /// This will embed the command and subcommand appropriately in an ExtendedPacketizationPiccoloCommand, which
        /// can be invoked using IPiccoloCommandProcessor.ExecuteCommand() / IPiccoloCommandProcessor.ExecuteCommandAsync().
        /// </summary>
        /// <remarks>You probably want to call <see cref="Phy2MbpsEnableAsync(byte)" />, this method is useful for handling queuing of
        /// multiple commands, and manipulating retries</remarks>
        /// <returns>a new IPiccoloCommand instance ready for processing</returns>
        public IPiccoloCommand<INullResponse> CreateCommand(byte enable) {
            // An unsupported device throws before the command bytes are built.
            if (!IsSupported) {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug($"Creating RfPhy2MbpsEnableV1(enable: {enable})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId,
                                                                           ToBytes(enable),
                                                                           _isProgrammingLockRequired);
        }

        /// <summary>
        /// Converts data passed in by RfPhy2MbpsEnableV1 into a byte array appropriate for command processing by the extended
        /// command processor
        /// </summary>
        /// <returns>a byte array to be used by the extended command processor</returns>
        public static IReadOnlyList<byte> ToBytes(byte enable) {
            var bytes = new List<byte>();

            // Add the command parts
            bytes.Add(CmdId);
            bytes.Add(SubCmdId);

            // Calculate the additional length of data
            var dataLength = (byte)2;
            // The data length of 2 covers the test ID byte and the enable byte that follow it.
            bytes.Add(dataLength);
            // 0x0C is written as a literal; it is not taken from TestCommandId.
            bytes.AddRange(0x0C.ToBigEndianBytes(1));

            // The output is always five bytes, for example enable 1 gives 13 0D 02 0C 01.
            bytes.Add(enable);
            return bytes;
        }

        /// <summary>
        /// Attempts to convert byte data into parameters as passed into RfPhy2MbpsEnableV1 (only processes up to the enable
        /// value, and (as all other fields are integer constants we do process those))
        /// </summary>
        /// <param name="bytes">Bytes to convert (must be at least 5 bytes)</param>
        /// <returns>The enable value</returns>
        /// <remarks>This is primarily useful for command testing</remarks>
        public static byte FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            // Verify the cmd and subCmd match, as we are done here if they do not (we don't use any arguments from the command)
            if (bytes.Array![bytes.Offset] != CmdId) {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubCmdId) {
                throw new PiccoloProtocolCommandException("Unexpected subCmdId value");
            }

            // The received data length is trusted as-is and used only to find the remaining bytes.
            var dataLength = bytes.Array[bytes.Offset + 2];
            // Offsets 0 to 3 are read without checking Count.
            if (bytes.Array[bytes.Offset + 3] != 0x0C) {
                throw new PiccoloProtocolCommandException("Unexpected testCommandId value");
            }

            // A four-byte input yields enable 0 instead of throwing.
            var enable = bytes.Count < 5 ? (byte)0 : bytes.Array[bytes.Offset + 4];

            // Remaining bytes start after the three header bytes plus dataLength, for example
            // dataLength 2 consumes five bytes.
            remainingBytes = bytes.Count <= dataLength + 3 ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip<byte>(dataLength + 3);
            return enable;
        }
    }
}
