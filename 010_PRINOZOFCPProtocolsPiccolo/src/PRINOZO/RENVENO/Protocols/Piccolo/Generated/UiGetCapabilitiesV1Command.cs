using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

// Generated code - do not edit.

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// This class implements the Ui.GetCapabilities command.
    /// </summary>
    internal class UiGetCapabilitiesV1Command : IUiGetCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// The capability bit for Ui.GetCapabilities (1).
        /// </summary>
        public const int CapabilityBitIndex = 1;

        /// <summary>
        /// Gets the service identifier for this command (2).
        /// </summary>
        public static byte ServiceId { get; } = (byte)2;

        /// <summary>
        /// Gets the command identifier (18).
        /// </summary>
        public static byte CmdId { get; } = (byte)18;

        /// <summary>
        /// Gets the subcommand identifier (1).
        /// </summary>
        public static byte SubcmdId { get; } = (byte)1;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Gets a value indicating whether the command is supported by the current firmware version.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UiGetCapabilitiesV1Command"/> class.
        /// </summary>
        /// <param name="commandProcessor">The command processor instance to use when executing the command.</param>
        /// <param name="capabilities">The set of supported capabilities for the current firmware version.</param>
        /// <param name="logger">A logger instance to use when logging.</param>
        public UiGetCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// This command can be used to retrieve the Ui capabilities.
        /// </summary>
        /// <returns>Thrown if the command is not supported by the current firmware version.</returns>
        public Task<ISet<int>> GetCapabilitiesAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing UiGetCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// This command can be used to retrieve the Ui capabilities.
        /// </summary>
        /// <returns>Thrown if the command is not supported by the current firmware version.</returns>
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug("Creating UiGetCapabilitiesV1()");
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Encodes the command fields as bytes.
        /// </summary>
        /// <returns>The encoded bytes.</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            return new List<byte> { (byte)18, (byte)1 };
        }

        /// <summary>
        /// Decodes the command fields from bytes.
        /// </summary>
        /// <param name="bytes">The bytes to decode from.</param>
        /// <param name="remainingBytes">Any remaining bytes (that have not been processed).</param>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            remainingBytes = (bytes.Count > 2)
                ? bytes.Skip(2)
                : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
