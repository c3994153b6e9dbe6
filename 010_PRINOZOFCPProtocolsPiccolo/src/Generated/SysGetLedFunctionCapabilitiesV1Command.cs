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
    /// SysGetLedFunctionCapabilities command, free of exceptions, that returns a bit stream of the LedFunction enumeration
    /// </summary>
    /// <exception cref="PiccoloProtocolCommandException">Thrown when an error occurs in communicating the command to the VCU</exception>
    internal class SysGetLedFunctionCapabilitiesV1Command : ISysGetLedFunctionCapabilitiesV1Command, IIsSupportedCommand {
        /// <summary>
        /// The capability index corresponding to the feature associated with this command
        /// </summary>
        public const int CapabilityBitIndex = 35;
        /// <summary>
        /// Never assigned, so this query never requires the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// If true, the underlying device supports this command and GetLedFunctionCapabilitiesAsync will function; if false, it will throw an exception if called.
        /// </summary>
        public bool IsSupported { get; }
        
        /// <summary>
        /// Construct a new SysGetLedFunctionCapabilitiesCommand
        /// </summary>
        /// <seealso cref="SysGetLedFunctionCapabilitiesV1Command"/>
        public SysGetLedFunctionCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger) {
            // The processor and logger are stored as given; the logger may be null.
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is decided once, from capability 35.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }


        /// <summary>
        /// Create and execute command to read SysGetLedFunctionCapabilities
        /// </summary>
        /// <seealso cref="CreateCommand"/>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when an error occurs in communicating the command to the VCU</exception>
        public Task<ISet<int>> GetLedFunctionCapabilitiesAsync() {
            // CreateCommand throws first if the command is unsupported.
            var command = CreateCommand();
            _logger?.Debug("Executing SysGetLedFunctionCapabilitiesV1()");
            // Not cancellable; the result is a set of LED function indexes.
            return _commandProcessor.ExecuteCommandAsync(command, default(CancellationToken));
        }

        /// <summary>
        /// Create command for SysGetLedFunctionCapabilities for execution
        /// </summary>
        /// <seealso cref="GetLedFunctionCapabilitiesAsync"/>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when command is not supported by the underlying device</exception>
        public IPiccoloCommand<ISet<int>> CreateCommand() {
            // A device without capability 35 is never sent this query.
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating SysGetLedFunctionCapabilitiesV1()");

            // The shared set-of-ints command decodes the reply, so there is no response type here.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
                     (PiccoloServiceType) ServiceId, ToBytes(),
                     _isProgrammingLockRequired);
        }
        
        /// <summary>
        /// Generate byte Collection for SysGetLedFunctionCapabilities command parameters
        /// </summary>
        public static IReadOnlyList<byte> ToBytes() {
            // The payload is three bytes: 0x0A, then the two-byte LedFunction enumeration ID.
            var bytes = new List<byte> {CmdId};

            // Big-endian, two bytes only.
            bytes.AddRange(
                     ((int) EnumItemId)
                    .ToBigEndianBytes(2));

            return bytes;
        }
        
        /// <summary>
        /// Process the beginning of the provided bytes, validating the parameters defining the SysGetLedFunctionCapabilities command
        /// </summary>
        /// <remarks>Use of this command is typically combined with the FromBytes method of the response class using the remainingBytes.</remarks>
        /// <exception cref="PiccoloProtocolCommandException">Thrown if the bytes do not contain a valid command</exception>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {

            // Indexes without a Count check, so fewer than three bytes can throw an index error.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            // The enumeration ID is what separates this query from the other capability queries
            // under 0x0A.
            if (bytes.GetUInt16(1, true) != (int)EnumItemId) throw new PiccoloProtocolCommandException("Unexpected enumItemId value");

            // The three header bytes are consumed and the rest is returned.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
        
        /// <summary>
        /// The service ID assigned to this command protocol
        /// </summary>
        public static byte ServiceId { get; } = 0x02;

        /// <summary>
        /// The command ID assigned to the SysGetLedFunctionCapabilities command protocol
        /// </summary>
        public static byte CmdId { get; } = 0x0A;
        
        /// <summary>
        /// The Queryable EnumerationDefinition ID assigned to the SysGetLedFunctionCapabilities command protocol
        /// </summary>
        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.LedFunction;


    }
}
