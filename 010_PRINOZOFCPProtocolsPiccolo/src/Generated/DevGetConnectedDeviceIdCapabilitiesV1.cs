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
    /// Sends CmdId 10, the same one used by DevGetEnumCapabilitiesV1, with the enumeration id fixed
    /// to ConnectedDeviceId.
    /// </summary>
    internal class DevGetConnectedDeviceIdCapabilitiesV1Command : IDevGetConnectedDeviceIdCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability 39 gates only this command.
        /// </summary>
        public const int CapabilityBitIndex = 39;

        /// <summary>
        /// Never assigned, so the programming-lock flag is always false.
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
        public static byte CmdId { get; } = 10;
        /// <summary>
        /// Must match the id found in a parsed reply, or FromBytes throws.
        /// </summary>
        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.ConnectedDeviceId;

        /// <summary>
        /// Indicates whether or not the command is supported by the device
        /// </summary>
        public bool IsSupported { get; }

        public DevGetConnectedDeviceIdCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is fixed for the lifetime of this instance.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Gets capabilities from EnumConnectedDeviceId enum
        /// </summary>
        public Task<ISet<int>> GetConnectedDeviceIdCapabilitiesAsync()
        {
            var command = CreateCommand();
            _logger?.Debug($"Executing DevGetConnectedDeviceIdCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync<ISet<int>>(command, CancellationToken.None);
        }

        /// <summary>
        /// Creates a <see cref="IPiccoloCommand"/> for the DevGetConnectedDeviceIdCapabilities.V1 command
        /// </summary>
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating DevGetConnectedDeviceIdCapabilitiesV1()");
            // Same result type as the other capability queries: a set of ints.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Serialize the command into a byte array
        /// </summary>
        /// <returns>Byte array representation of the command</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            // CmdId followed by a two-byte enumeration id, with no length byte.
            var bytes = new List<byte> { CmdId };

            // Written big-endian in two bytes. For example, an id of 258 gives 1, 2.
            bytes.AddRange(((int)EnumItemId).ToBigEndianBytes(2));

            return bytes;
        }

        /// <summary>
        /// Parse the command from a byte array
        /// </summary>
        /// <param name="bytes">Byte array representation of the command's response</param>
        /// <param name="remainingBytes">Byte array of bytes remaining after command's response parsed</param>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Needs at least three bytes; the true argument selects big-endian, matching ToBytes.
            var actualEnumItemId = bytes.GetUInt16(1, true);
            if (actualEnumItemId != (ushort)EnumItemId)
            {
                // A reply for a different enumeration is rejected here.
                throw new PiccoloProtocolCommandException("Unexpected enumItemId value");
            }

            // Consumes exactly three bytes and leaves the rest for the next parser.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
