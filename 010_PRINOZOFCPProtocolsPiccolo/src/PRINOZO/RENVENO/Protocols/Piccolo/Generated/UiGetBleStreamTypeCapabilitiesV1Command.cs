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
    /// This class implements the Ui.GetBleStreamTypeCapabilities command.
    /// </summary>
    internal class UiGetBleStreamTypeCapabilitiesV1Command : IUiGetBleStreamTypeCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// The capability bit for Ui.GetBleStreamTypeCapabilities (10).
        /// </summary>
        public const int CapabilityBitIndex = 10;

        /// <summary>
        /// Gets the service identifier for this command (2).
        /// </summary>
        public static byte ServiceId { get; } = (byte)2;

        /// <summary>
        /// Gets the command identifier (10).
        /// </summary>
        public static byte CmdId { get; } = (byte)10;

        /// <summary>
        /// Gets the object identifier for Ui.GetBleStreamTypeCapabilities.
        /// </summary>
        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.BleStreamType;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Gets a value indicating whether the command is supported by the current firmware version.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UiGetBleStreamTypeCapabilitiesV1Command"/> class.
        /// </summary>
        /// <param name="commandProcessor">The command processor instance to use when executing the command.</param>
        /// <param name="capabilities">The set of supported capabilities for the current firmware version.</param>
        /// <param name="logger">A logger instance to use when logging.</param>
        public UiGetBleStreamTypeCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// This command can be used to retrieve the options available from a queryable enumeration.
        /// </summary>
        /// <returns>Thrown if the command is not supported by the current firmware version.</returns>
        public Task<ISet<int>> GetBleStreamTypeCapabilitiesAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing UiGetBleStreamTypeCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// This command can be used to retrieve the options available from a queryable enumeration.
        /// </summary>
        /// <returns>Thrown if the command is not supported by the current firmware version.</returns>
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug("Creating UiGetBleStreamTypeCapabilitiesV1()");
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Encodes the command fields as bytes.
        /// </summary>
        /// <returns>The encoded bytes.</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            var result = new List<byte> { CapabilityBitIndex };
            result.AddRange(((int)QueryableEnumerationDefinitionIds.BleStreamType).ToBigEndianBytes(2));
            return result;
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
            if (bytes.GetUInt16(1, true) != (ushort)QueryableEnumerationDefinitionIds.BleStreamType)
            {
                throw new PiccoloProtocolCommandException("Unexpected enumItemId value");
            }

            remainingBytes = (bytes.Count > 3)
                ? bytes.Skip(3)
                : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
