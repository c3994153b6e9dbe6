using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// DevGetCapabilities.V1 interface implementation
    /// </summary>
    internal class DevGetCapabilitiesV1Command : IDevGetCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// This command is gated by capability 1, so it is only usable once a capability set
        /// already contains that value.
        /// </summary>
        public const int CapabilityBitIndex = 1;

        /// <summary>
        /// Never assigned, so false is always passed for the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// The <see cref="ServiceId"/> byte of the command
        /// </summary>
        public static byte ServiceId { get; } = 2;

        /// <summary>
        /// The <see cref="CmdId"/> byte of the command
        /// </summary>
        public static byte CmdId { get; } = 1;

        /// <summary>
        /// Indicates whether or not the command is supported by the device
        /// </summary>
        public bool IsSupported { get; }

        public DevGetCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Decided once here; a set lacking 1 makes every call throw.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Gets protocol capabilities
        /// </summary>
        public Task<ISet<int>> GetCapabilitiesAsync()
        {
            // Throws before logging if the command is unsupported.
            var command = CreateCommand();
            _logger?.Debug($"Executing DevGetCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync<ISet<int>>(command, CancellationToken.None);
        }

        /// <summary>
        /// Creates a <see cref="IPiccoloCommand"/> for the DevGetCapabilities.V1 command
        /// </summary>
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating DevGetCapabilitiesV1()");
            // Returns the capability numbers as a set of ints; those values are what the
            // constructors of these commands check.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Serialize the command into a byte array
        /// </summary>
        /// <returns>Byte array representation of the command</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The request is the CmdId alone, with no length byte and no arguments.
            return new List<byte> { CmdId };
        }

        /// <summary>
        /// Parse the command's response from a byte array
        /// </summary>
        /// <param name="bytes">Byte array representation of the command's response</param>
        /// <param name="remainingBytes">Byte array of bytes remaining after command's response parsed</param>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // An empty segment fails on indexing before this comparison can be made.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Only the CmdId is consumed. For example, a 4-byte segment leaves 3 bytes.
            remainingBytes = bytes.Count > 1 ? bytes.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
