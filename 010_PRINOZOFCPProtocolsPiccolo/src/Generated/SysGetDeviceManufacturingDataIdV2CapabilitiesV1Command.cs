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
    /// SysGetDeviceManufacturingDataIdV2Capabilities command, free of exceptions, that returns a bit stream of the DeviceManufacturingDataIdV2 enumeration
    /// </summary>
    /// <exception cref="PiccoloProtocolCommandException">Thrown when an error occurs in communicating the command to the VCU</exception>
    internal class SysGetDeviceManufacturingDataIdV2CapabilitiesV1Command : ISysGetDeviceManufacturingDataIdV2CapabilitiesV1Command, IIsSupportedCommand {
        /// <summary>
        /// The capability index corresponding to the feature associated with this command
        /// </summary>
        public const int CapabilityBitIndex = 29;
        /// <summary>
        /// Never set, so it is always false when passed to the command.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// If true, the underlying device supports this command and GetDeviceManufacturingDataIdAsync will function; if false, it will throw an exception if called.
        /// </summary>
        public bool IsSupported { get; }
        
        /// <summary>
        /// Construct a new SysGetDeviceManufacturingDataIdV2CapabilitiesCommand
        /// </summary>
        /// <seealso cref="SysGetDeviceManufacturingDataIdV2CapabilitiesV1Command"/>
        public SysGetDeviceManufacturingDataIdV2CapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger) {
            // The processor is stored without a null check; a null value only fails when the
            // command is executed.
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Capability 29 gates this query, separately from the non-V2 query.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }


        /// <summary>
        /// Create and execute command to read SysGetDeviceManufacturingDataIdV2Capabilities
        /// </summary>
        /// <seealso cref="CreateCommand"/>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when an error occurs in communicating the command to the VCU</exception>
        public Task<ISet<int>> GetDeviceManufacturingDataIdAsync() {
            // Fails fast with a protocol exception when the command is unsupported.
            var command = CreateCommand();
            _logger?.Debug("Executing SysGetDeviceManufacturingDataIdV2CapabilitiesV1()");
            // Not cancellable; the result is the set of supported item indexes.
            return _commandProcessor.ExecuteCommandAsync(command, default(CancellationToken));
        }

        /// <summary>
        /// Create command for SysGetDeviceManufacturingDataIdV2Capabilities for execution
        /// </summary>
        /// <seealso cref="GetDeviceManufacturingDataIdAsync"/>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when command is not supported by the underlying device</exception>
        public IPiccoloCommand<ISet<int>> CreateCommand() {
            // Nothing is sent when capability 29 is missing.
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating SysGetDeviceManufacturingDataIdV2CapabilitiesV1()");

            // The generic set-of-ints command decodes the reply, so this class has no decoder of
            // its own.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
                     (PiccoloServiceType) ServiceId, ToBytes(),
                     _isProgrammingLockRequired);
        }
        
        /// <summary>
        /// Generate byte Collection for SysGetDeviceManufacturingDataIdV2Capabilities command parameters
        /// </summary>
        public static IReadOnlyList<byte> ToBytes() {
            // The command ID comes first, then the enumeration ID.
            var bytes = new List<byte> {CmdId};

            // The enumeration ID is sent as two big-endian bytes, so only its low 16 bits travel.
            bytes.AddRange(
                     ((int) EnumItemId)
                    .ToBigEndianBytes(2));

            return bytes;
        }
        
        /// <summary>
        /// Process the beginning of the provided bytes, validating the parameters defining the SysGetDeviceManufacturingDataIdV2Capabilities command
        /// </summary>
        /// <remarks>Use of this command is typically combined with the FromBytes method of the response class using the remainingBytes.</remarks>
        /// <exception cref="PiccoloProtocolCommandException">Thrown if the bytes do not contain a valid command</exception>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {

            // The first byte is read without a bounds check on Count.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            // This is the only field that tells this request apart from the other 0x0A capability
            // queries.
            if (bytes.GetUInt16(1, true) != (int)EnumItemId) throw new PiccoloProtocolCommandException("Unexpected enumItemId value");

            // Consumes the fixed three-byte header.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
        
        /// <summary>
        /// The service ID assigned to this command protocol
        /// </summary>
        public static byte ServiceId { get; } = 0x02;

        /// <summary>
        /// The command ID assigned to the SysGetDeviceManufacturingDataIdV2Capabilities command protocol
        /// </summary>
        public static byte CmdId { get; } = 0x0A;
        
        /// <summary>
        /// The Queryable EnumerationDefinition ID assigned to the SysGetDeviceManufacturingDataIdV2Capabilities command protocol
        /// </summary>
        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.DeviceManufacturingDataIdV2;


    }
}
