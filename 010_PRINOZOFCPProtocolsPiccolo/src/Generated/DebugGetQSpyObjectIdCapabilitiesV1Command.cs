using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Used to query the definition for the QSpyObjectId enumeration: This is a set of id values indicating what QSpy Object Ids are supported by the AID
    /// </summary>
    /// <remarks>
    /// Command Symbol: PCLO_LPI_DEBUG_GET_QSPY_OBJECT_ID_CAPABILITIES_V1_RESPONSE
    ///
    /// Versions of the LP Interface with this command implemented:
    /// - LPI v1.11.0
    ///
    /// Capability bit indices for this command:
    /// - 10
    /// </remarks>
    internal class DebugGetQSpyObjectIdCapabilitiesV1Command : IDebugGetQSpyObjectIdCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// The capability bit index indicating support for this command
        /// </summary>
        public const int CapabilityBitIndex = 10;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        private readonly bool _isProgrammingLockRequired;
        public bool IsSupported { get; }

        /// <summary>
        /// Constructor for <see cref="IDebugGetQSpyObjectIdCapabilitiesV1Command"/>
        /// </summary>
        /// <param name="commandProcessor">An <see cref="IPiccoloCommandProcessor"/> instance to use for all interactions with the AID</param>
        /// <param name="capabilities">Any known capabilities of the AID</param>
        /// <param name="logger">A logger instance to which trace messages pertaining to the operation of this command should be sent</param>
        public DebugGetQSpyObjectIdCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Shares capability bit 10 with the record id command, so both are supported or
            // neither is.
            IsSupported = capabilities.Contains(/* CapabilityBitIndex */ 10);
        }

        /// <inheritdoc />
        public Task<ISet<int>> GetQSpyObjectIdCapabilitiesAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing DebugGetQSpyObjectIdCapabilitiesV1()");
            // Not cancellable, because the token is always None. The reply is decoded as a set of
            // integers by the command type, not by FromBytes here.
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }

        /// <inheritdoc />
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            // Throws before building bytes if capability bit 10 was absent at construction.
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");

            _logger?.Debug("Creating DebugGetQSpyObjectIdCapabilitiesV1()");
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Converts the POCO to a byte array suitable for passing to a wrapper interface
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte> { CmdId };
            // Request layout is CmdId followed by the enumeration id as 2 big-endian bytes. For
            // example, 46 gives 0A 00 2E. This literal must agree with EnumItemId and with the
            // check in FromBytes.
            bytes.AddRange(/* EnumItem */ 46.ToBigEndianBytes(/* EnumItemIdDefinitionLengthBytes */ 2));
            return bytes;
        }

        /// <summary>
        /// Converts a byte array to a POCO
        /// </summary>
        /// <param name="bytes">The raw bytes from a stream of data</param>
        /// <param name="remainingBytes">The remaining bytes after decoding</param>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Input is assumed to hold at least 3 bytes. No count check comes before these reads.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.GetUInt16(1, true) != /* EnumItem */ 46) throw new PiccoloProtocolCommandException("Unexpected enumItemId value");

            // Three bytes are consumed. Anything after them is handed back.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;

        }

        /// <summary>
        /// The service id for this command
        /// </summary>
        public static byte ServiceId { get; } = 2;
        /// <summary>
        /// The command id for this command
        /// </summary>
        public static byte CmdId { get; } = 10;
        /// <summary>
        /// The<see cref="QueryableEnumerationDefinitionIds"/> id for this command
        /// </summary>
        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.QSpyObjectId;
    }
}
