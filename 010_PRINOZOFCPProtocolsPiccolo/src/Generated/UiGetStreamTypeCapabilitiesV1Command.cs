namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    /// <summary>
    /// Inlcudes all the information regarding GetStreamTypeCapabilitiesV1
    /// </summary>
    internal class UiGetStreamTypeCapabilitiesV1Command : IUiGetStreamTypeCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Gets the Service ID for this command.
        /// </summary>
        public static byte ServiceId { get; } = 2;

        /// <summary>
        /// Gets the command ID for the command.
        /// </summary>
        public static byte CmdId { get; } = 10;

        /// <summary>
        ///  Gets the Enumeration Item ID for the command.
        /// </summary>
        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.StreamType;

        /// <summary>
        /// Gets the capability index (bit).
        /// </summary>
        public const int CapabilityBitIndex = 10;

        /// <summary>
        /// This field is never assigned, so false is always passed as the lock flag.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Gets a value indicating whether the command is supported by the HI device.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UiGetStreamTypeCapabilitiesV1Command"/> class.
        /// </summary>
        /// <param name="commandProcessor">Command processor.</param>
        /// <param name="capabilities">Device capabilities.</param>
        /// <param name="logger">Diagnostics logger.</param>
        public UiGetStreamTypeCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;

            // Support is read once from the capability set, using bit 10.
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Returns a task that will execute this command.
        /// </summary>
        /// <returns>Task representing the command.</returns>
        public System.Threading.Tasks.Task<ISet<int>> GetStreamTypeCapabilitiesAsync()
        {
            // An unsupported device throws synchronously here, from CreateCommand.
            var command = this.CreateCommand();

            _logger?.Debug("Executing UiGetStreamTypeCapabilitiesV1()");

            // create and execute command
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Creates an command object to execute the command in an execution engine.
        /// </summary>
        /// <returns>Command object to be executed.</returns>
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug("Creating UiGetStreamTypeCapabilitiesV1()");

            // The reply is decoded by the set-of-ints command type, so no response class or
            // decoder is used here.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Converts the command into the byte array that should be sent to the Aid.
        /// </summary>
        /// <returns>Byte array.</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The first request byte is the const CapabilityBitIndex (10), not CmdId. Both equal
            // 10, so the bytes sent match the CmdId check in FromBytes. If either value changes,
            // they will no longer match.
            var result = new List<byte>()
            {
                CapabilityBitIndex,
            };
            // The request is 3 bytes long: 10, then the enumeration item id 5 as two big-endian
            // bytes.
            result.AddRange(5.ToBigEndianBytes(2));
            return result;
        }

        /// <summary>
        /// Validates the byte array starts with the corresponding DataId values for this command.
        /// </summary>
        /// <param name="bytes">Bytes to validate for the current command.</param>
        /// <param name="remainingBytes">Bytes that were not used during decode.</param>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // No length check is made before indexing, so input shorter than 3 bytes fails outside
            // these checks.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // The check reads a 16-bit value at offset 1, matching the two bytes that ToBytes
            // writes after the first byte.
            if (bytes.GetUInt16(1) != 5)
            {
                throw new PiccoloProtocolCommandException("Unexpected enumItemId value");
            }

            // The 3-byte header is consumed, and any trailing bytes go to the next parser.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
