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
    /// Shares CmdId 10 with the fixed-id AccessPoint and ConnectedDeviceId commands but is gated by
    /// a separate capability, 10.
    /// </summary>
    internal class DevGetEnumCapabilitiesV1Command : IDevGetEnumCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Checked independently of 38 and 39, so this can be supported while the fixed-id commands
        /// are not, or the other way round.
        /// </summary>
        public const int CapabilityBitIndex = 10;

        /// <summary>
        /// Never assigned, so false is always passed as the programming-lock flag.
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
        /// Indicates whether or not the command is supported by the device
        /// </summary>
        public bool IsSupported { get; }

        public DevGetEnumCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Decided once at construction from the given set.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Gets the capabilities for the selected enumeration
        /// </summary>
        /// <param name="enumDefId">Enumeration identifier</param>
        public Task<ISet<int>> GetEnumCapabilitiesAsync(QueryableEnumerationDefinitionIds enumDefId)
        {
            // An unsupported command throws here, before logging.
            var command = CreateCommand(enumDefId);
            _logger?.Debug($"Executing DevGetEnumCapabilitiesV1(enumDefId: QueryableEnumerationDefinitionIds.{enumDefId})");
            return _commandProcessor.ExecuteCommandAsync<ISet<int>>(command, CancellationToken.None);
        }

        /// <summary>
        /// Creates a <see cref="IPiccoloCommand"/> for the DevGetEnumCapabilities.V1 command
        /// </summary>
        /// <param name="enumDefId">Enumeration identifier</param>
        public IPiccoloCommand<ISet<int>> CreateCommand(QueryableEnumerationDefinitionIds enumDefId)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating DevGetEnumCapabilitiesV1(enumDefId: QueryableEnumerationDefinitionIds.{enumDefId})");
            // The id chosen by the caller is written into the payload unchecked.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(enumDefId), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Serialize the command into a byte array
        /// </summary>
        /// <param name="enumDefId">Enumeration identifier</param>
        /// <returns>Byte array representation of the command</returns>
        public static IReadOnlyList<byte> ToBytes(QueryableEnumerationDefinitionIds enumDefId)
        {
            // Layout: CmdId, then a two-byte id, with no length byte.
            var bytes = new List<byte> { CmdId };

            // Only the low 16 bits are kept, big-endian. For example, an id of 10 gives 0, 10.
            bytes.AddRange(((int)enumDefId).ToBigEndianBytes(2));

            return bytes;
        }

        /// <summary>
        /// Parse the command from a byte array
        /// </summary>
        /// <param name="bytes">Byte array representation of the command's response</param>
        /// <param name="remainingBytes">Byte array of bytes remaining after command's response parsed</param>
        /// <returns>Enumeration identifier</returns>
        public static QueryableEnumerationDefinitionIds FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Read big-endian and returned unchecked; unlike the fixed-id commands, any id is
            // accepted.
            var enumDefId = bytes.GetUInt16(1, true);

            // Always consumes three bytes: CmdId plus the two-byte id.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;

            // A value with no matching enum member is still cast and returned as is.
            return (QueryableEnumerationDefinitionIds)enumDefId;
        }
    }
}
