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
    /// to AccessPoint.
    /// </summary>
    internal class DevGetAccessPointCapabilitiesV1Command : IDevGetAccessPointCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// This is 38, the same value DevForceExceptionV1 checks, so both commands follow one
        /// capability.
        /// </summary>
        public const int CapabilityBitIndex = 38;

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
        /// Fixed enumeration id written into every request and required in every parsed reply.
        /// </summary>
        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.AccessPoint;

        /// <summary>
        /// Indicates whether or not the command is supported by the device
        /// </summary>
        public bool IsSupported { get; }

        public DevGetAccessPointCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Decided once at construction.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Gets capabilities from EnumAccessPoint enum
        /// </summary>
        public Task<ISet<int>> GetAccessPointCapabilitiesAsync()
        {
            var command = CreateCommand();
            _logger?.Debug($"Executing DevGetAccessPointCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync<ISet<int>>(command, CancellationToken.None);
        }

        /// <summary>
        /// Creates a <see cref="IPiccoloCommand"/> for the DevGetAccessPointCapabilities.V1 command
        /// </summary>
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating DevGetAccessPointCapabilitiesV1()");
            // The reply is turned into a set of ints by the command type, not by FromBytes here.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Serialize the command into a byte array
        /// </summary>
        /// <returns>Byte array representation of the command</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            // Unlike the ForceException commands, there is no length byte: CmdId, then a two-byte
            // enum id.
            var bytes = new List<byte> { CmdId };

            // Two bytes, big-endian. For example, an id of 5 gives the bytes 0, 5.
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

            // The true argument reads the two bytes in big-endian order, matching how ToBytes
            // writes them.
            var actualEnumItemId = bytes.GetUInt16(1, true);
            // Rejects a reply for any other enumeration, even if it carries the same CmdId.
            if (actualEnumItemId != (ushort)EnumItemId)
            {
                throw new PiccoloProtocolCommandException("Unexpected enumItemId value");
            }

            // Always consumes exactly three bytes: CmdId plus the two-byte id.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
