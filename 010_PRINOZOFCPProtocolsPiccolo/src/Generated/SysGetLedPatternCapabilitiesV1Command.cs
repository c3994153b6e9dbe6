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
    /// SysGetLedPatternCapabilities command, free of exceptions, that returns a bit stream of the LedPattern enumeration
    /// </summary>
    /// <exception cref="PiccoloProtocolCommandException">Thrown when an error occurs in communicating the command to the VCU</exception>
    internal class SysGetLedPatternCapabilitiesV1Command : ISysGetLedPatternCapabilitiesV1Command, IIsSupportedCommand {
        /// <summary>
        /// The capability index corresponding to the feature associated with this command
        /// </summary>
        public const int CapabilityBitIndex = 37;
        /// <summary>
        /// Never assigned, so this query never requires the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// If true, the underlying device supports this command and GetLedPatternCapabilitiesAsync will function; if false, it will throw an exception if called.
        /// </summary>
        public bool IsSupported { get; }
        
        /// <summary>
        /// Construct a new SysGetLedPatternCapabilitiesCommand
        /// </summary>
        /// <seealso cref="SysGetLedPatternCapabilitiesV1Command"/>
        public SysGetLedPatternCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger) {
            // The arguments are stored unchecked; only the logger is used through a null check.
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Capability 37 decides support once, at construction.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }


        /// <summary>
        /// Create and execute command to read SysGetLedPatternCapabilities
        /// </summary>
        /// <seealso cref="CreateCommand"/>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when an error occurs in communicating the command to the VCU</exception>
        public Task<ISet<int>> GetLedPatternCapabilitiesAsync() {
            // Throws synchronously, before any I/O, when the command is unsupported.
            var command = CreateCommand();
            _logger?.Debug("Executing SysGetLedPatternCapabilitiesV1()");
            // Runs without cancellation and yields the set of LED pattern indexes.
            return _commandProcessor.ExecuteCommandAsync(command, default(CancellationToken));
        }

        /// <summary>
        /// Create command for SysGetLedPatternCapabilities for execution
        /// </summary>
        /// <seealso cref="GetLedPatternCapabilitiesAsync"/>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when command is not supported by the underlying device</exception>
        public IPiccoloCommand<ISet<int>> CreateCommand() {
            // A device without capability 37 is never queried.
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating SysGetLedPatternCapabilitiesV1()");

            // The shared set-of-ints command returns the decoded set directly.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
                     (PiccoloServiceType) ServiceId, ToBytes(),
                     _isProgrammingLockRequired);
        }
        
        /// <summary>
        /// Generate byte Collection for SysGetLedPatternCapabilities command parameters
        /// </summary>
        public static IReadOnlyList<byte> ToBytes() {
            // The command ID is followed by the LedPattern enumeration ID.
            var bytes = new List<byte> {CmdId};

            // The enumeration ID is sent as two big-endian bytes.
            bytes.AddRange(
                     ((int) EnumItemId)
                    .ToBigEndianBytes(2));

            return bytes;
        }
        
        /// <summary>
        /// Process the beginning of the provided bytes, validating the parameters defining the SysGetLedPatternCapabilities command
        /// </summary>
        /// <remarks>Use of this command is typically combined with the FromBytes method of the response class using the remainingBytes.</remarks>
        /// <exception cref="PiccoloProtocolCommandException">Thrown if the bytes do not contain a valid command</exception>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {

            // Reads the header without checking that three bytes exist.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            // A matching command ID alone is not enough; the enumeration ID must also match.
            if (bytes.GetUInt16(1, true) != (int)EnumItemId) throw new PiccoloProtocolCommandException("Unexpected enumItemId value");

            // Anything after the three-byte header is returned to the caller.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
        
        /// <summary>
        /// The service ID assigned to this command protocol
        /// </summary>
        public static byte ServiceId { get; } = 0x02;

        /// <summary>
        /// The command ID assigned to the SysGetLedPatternCapabilities command protocol
        /// </summary>
        public static byte CmdId { get; } = 0x0A;
        
        /// <summary>
        /// The Queryable EnumerationDefinition ID assigned to the SysGetLedPatternCapabilities command protocol
        /// </summary>
        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.LedPattern;


    }
}
