using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
    /// <summary>
    /// SysGetDeviceManufacturingDataIdCapabilities command, free of exceptions, that returns a bit stream of the DeviceManufacturingDataId enumeration
    /// </summary>
    /// <exception cref="PiccoloProtocolCommandException">Thrown when an error occurs in communicating the command to the VCU</exception>
    internal class SysGetDeviceManufacturingDataIdCapabilitiesV1Command : ISysGetDeviceManufacturingDataIdCapabilitiesV1Command, IIsSupportedCommand {
        /// <summary>
        /// The capability index corresponding to the feature associated with this command
        /// </summary>
        public const int CapabilityBitIndex = 10;
        /// <summary>
        /// Never assigned, so it stays false; the query never asks for the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// If true, the underlying device supports this command and GetDeviceManufacturingDataIdCapabilitiesAsync will function; if false, it will throw an exception if called.
        /// </summary>
        public bool IsSupported { get; }
        
        /// <summary>
        /// Construct a new SysGetDeviceManufacturingDataIdCapabilitiesCommand
        /// </summary>
        /// <seealso cref="SysGetDeviceManufacturingDataIdCapabilitiesV1Command"/>
        public SysGetDeviceManufacturingDataIdCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger) {
            // The processor is stored without a null check; a null value only fails when the
            // command is executed.
            _commandProcessor = commandProcessor;
            _logger = logger;
            // The capability is checked once, against index 10.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }


        /// <summary>
        /// Create and execute command to read SysGetDeviceManufacturingDataIdCapabilities
        /// </summary>
        /// <seealso cref="CreateCommand"/>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when an error occurs in communicating the command to the VCU</exception>
        public Task<ISet<int>> GetDeviceManufacturingDataIdCapabilitiesAsync() {
            // Throws before any logging or I/O when the command is unsupported.
            var command = CreateCommand();
            _logger?.Debug("Executing SysGetDeviceManufacturingDataIdCapabilitiesV1()");
            // No cancellation token is passed; the result is the set of supported item indexes.
            return _commandProcessor.ExecuteCommandAsync(command, default(CancellationToken));
        }

        /// <summary>
        /// Create command for SysGetDeviceManufacturingDataIdCapabilities for execution
        /// </summary>
        /// <seealso cref="GetDeviceManufacturingDataIdCapabilitiesAsync"/>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when command is not supported by the underlying device</exception>
        public IPiccoloCommand<ISet<int>> CreateCommand() {
            // A device without capability 10 is never queried.
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating SysGetDeviceManufacturingDataIdCapabilitiesV1()");

            // Uses the shared set-of-ints command, so there is no response class or decoder here.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
                     (PiccoloServiceType) ServiceId, ToBytes(),
                     _isProgrammingLockRequired);
        }
        
        /// <summary>
        /// Generate byte Collection for SysGetDeviceManufacturingDataIdCapabilities command parameters
        /// </summary>
        public static IReadOnlyList<byte> ToBytes() {
            // The payload is three bytes: the command ID, then a two-byte enumeration ID.
            var bytes = new List<byte> {CmdId};

            // The enumeration ID is big-endian and truncated to two bytes. Example: ID 0x0102
            // gives 0x01 0x02.
            bytes.AddRange(
                     ((int) EnumItemId)
                    .ToBigEndianBytes(2));

            return bytes;
        }
        
        /// <summary>
        /// Process the beginning of the provided bytes, validating the parameters defining the SysGetDeviceManufacturingDataIdCapabilities command
        /// </summary>
        /// <remarks>Use of this command is typically combined with the FromBytes method of the response class using the remainingBytes.</remarks>
        /// <exception cref="PiccoloProtocolCommandException">Thrown if the bytes do not contain a valid command</exception>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {

            // The command byte is read without a length check, so a short segment gives an index
            // error.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            // The enumeration ID must match, because every capability query shares command ID 0x0A
            // and only this field tells them apart.
            if (bytes.GetUInt16(1, true) != (int)EnumItemId) throw new PiccoloProtocolCommandException("Unexpected enumItemId value");

            // Exactly three bytes are consumed.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
        
        /// <summary>
        /// The service ID assigned to this command protocol
        /// </summary>
        public static byte ServiceId { get; } = 0x02;

        /// <summary>
        /// The command ID assigned to the SysGetDeviceManufacturingDataIdCapabilities command protocol
        /// </summary>
        public static byte CmdId { get; } = 0x0A;
        
        /// <summary>
        /// The Queryable EnumerationDefinition ID assigned to the SysGetDeviceManufacturingDataIdCapabilities command protocol
        /// </summary>
        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.DeviceManufacturingDataId;


    }
}
