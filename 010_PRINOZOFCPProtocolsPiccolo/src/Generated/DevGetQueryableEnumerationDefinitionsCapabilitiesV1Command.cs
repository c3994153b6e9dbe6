using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    // Dev Get Queryable Enumeration Definition Capabilities (V1)
    internal class DevGetQueryableEnumerationDefinitionsCapabilitiesV1Command : IDevGetQueryableEnumerationDefinitionsCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// The expected capabilityBitIndex for this command to be supported by the connected peer
        /// </summary>
        public const int CapabilityBitIndex = 10;
        
        /// <summary> ServiceId for the command </summary>
        public static byte ServiceId { get; } = 2;
        
        /// <summary> CmdId for the command </summary>
        public static byte CmdId { get; } = 10;

        /// <summary> EnumItemId for the commands single-value response argument </summary>
        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.QueryableEnumerationDefinitions;

        /// <summary>
        /// Is the command availble to invoke by the connected peer
        /// </summary>
        public bool IsSupported { get; }
        
        /// <summary>
        /// Passed to every command this type creates, and nothing in this class assigns it after
        /// construction.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly Common.Logging.ICategorizedLogger _logger;

        /// <summary>
        /// Creates an instance of the Dev Get Queryable Enumeration Definition Capabilities (V1) command
        /// </summary>
        /// <param name="commandProcessor">The command processor that exchanges the command and response with the AID</param>
        /// <param name="capabilities">The set of available capabilities from the connected peer</param>
        /// <param name="logger">(Optional) A logger instance to log rich details from the implementation</param>
        public DevGetQueryableEnumerationDefinitionsCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, Common.Logging.ICategorizedLogger logger)
        {
            // Only the IsSupported outcome is kept; the capabilities set itself is not stored.
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Capability index 10 must be present in the set, or CreateCommand throws on every
            // call.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        
        /// <summary>
        /// Dev Get Queryable Enumeration Definition Capabilities (V1) <para />
        /// Retrieves a list of queryable enumeration definition (QE) capabilities (V1) of the AID
        /// </summary>
        /// <returns>Queryable enumeration definition (QE) capabilities (V1) of the connected AID</returns>
        public Task<ISet<int>> GetQueryableEnumerationDefinitionsCapabilitiesAsync()
        {
            // CreateCommand throws before anything is logged or sent if the peer lacks the
            // capability.
            var cmd = CreateCommand();
            _logger?.Debug($"Executing DevGetQueryableEnumerationDefinitionsCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync(cmd);
        }

        /// <summary>
        /// Creates but does not execute a DevGetQueryableEnumerationDefinitionsCapabilitiesV1 instance
        /// </summary>
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            // Checked at creation, so an unsupported command never reaches the command processor.
            if (!IsSupported)
                throw new PiccoloProtocolCommandException($"Command not supported");
            _logger?.Debug($"Creating DevGetQueryableEnumerationDefinitionsCapabilitiesV1()");
            // The response is decoded as a set of ints by the command type, so this class needs no
            // ResponseDecoder.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
                (PiccoloServiceType)ServiceId,
                ToBytes(),
                _isProgrammingLockRequired);
        }

        /// <summary> Serialize the command to a byte array </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The wire form is three bytes: the command ID followed by the enum item ID 1101 as
            // two big-endian bytes.
            var bytes = new List<byte> {CmdId};
            bytes.AddRange(1101.ToBigEndianBytes(2));
            return bytes;
        }

        /// <summary> Deserialize the command from a byte array </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Only the command ID and the enum item ID are checked; any bytes after them are
            // handed back untouched.
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            // This reads bytes 1 and 2, so the input must hold at least three bytes.
            if (bytes.GetUInt16(1, true) != 1101)
                throw new PiccoloProtocolCommandException($"Unexpected enumItemId value");
            // Remaining bytes start after the 3-byte header; with exactly three bytes they are
            // empty.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
