using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// 
    ///CZ rozhraní:
    ///
    ///&lt;ufm:user_func_header&gt;
    ///
    /// NAME: DebugGetGroupInfoV1
    ///
    /// DESCRIPTION -------------------------------------------------------------
    ///
    /// Gets information about group (sequence of parameters) within a context
    ///
    /// ARGUMENTS ---------------------------------------------------------------
    ///
    ///   None
    ///
    /// RETURN VALUE-------------------------------------------------------------
    ///
    ///   None
    ///
    /// ERROR CODES --------------------------------------------------------------
    ///
    /// As defined in Piccolo Supervisor specification, section 17.6.
    ///
    /// ENVIRONMENT --------------------------------------------------------------
    ///
    /// Hardware             PICOLO Aid, LPI IFAC board
    /// Firmware           DBG_CMD specification
    /// Memory restriction 5000 bytes in AID memory
    /// Multitasking       -
    /// Reentrancy         INTR_LOCKS = 1, TASK_STACK = 30
    /// Execution time     fixed
    ///
    /// HISTORY ------------------------------------------------------------------
    ///
    ///&lt;/ufm:user_func_header&gt;
    ///
    /// </summary>
    internal class DebugGetGroupInfoV1Command : IDebugGetGroupInfoV1Command, IIsSupportedCommand
    {
#region constants

        /// <summary>
        /// Service id specific to this command
        /// </summary>
        public static byte ServiceId { get; } = 0x02;

        /// <summary>
        /// CMD_ID specific to this command
        /// </summary>
        public static byte CmdId { get; } = 0x17;

        /// <summary>
        /// CMD_SUBID specific to this command
        /// </summary>
        public static byte SubcmdId { get; } = 0x0A;

        /// <summary>
        /// Bit index to use in DebugGetGroupInfoV1 to verify capability
        /// </summary>
        public const int CapabilityBitIndex = 10;

#endregion

#region fields

        /// <summary>
        /// Data whether the command requires programming lock or not
        /// </summary>
        private readonly bool _isProgrammingLockRequired;

        /// <summary>
        /// Reference to commandProcessor to use to execute command
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// What logger to log to
        /// </summary>
        private readonly ICategorizedLogger _logger;

#endregion

#region properties

        /// <summary>
        /// True if command is supported, false otherwise
        /// </summary>
        public bool IsSupported { get; }

#endregion

#region constructors

        /// <summary>
        /// Initializes the debug command object
        /// </summary>
        /// <param name="commandProcessor">Command processor</param>
        /// <param name="capabilities">Available capabilities</param>
        /// <param name="logger">Logger</param>
        public DebugGetGroupInfoV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Unlike the sibling commands, this one uses the constant instead of a literal.
            // Support is fixed at construction.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

#endregion

#region methods

        /// <summary>
        /// 
        ///RETURN VALUE-------------------------------------------------------------
        ///
        ///   None
        ///
        /// ERROR CODES --------------------------------------------------------------
        ///
        /// As defined in Piccolo Supervisor specification, section 17.6.
        ///
        /// ENVIRONMENT --------------------------------------------------------------
        ///
        /// Hardware             PICOLO Aid, LPI IFAC board
        /// Firmware           DBG_CMD specification
        /// Memory restriction 5000 bytes in AID memory
        /// Multitasking       -
        /// Reentrancy         INTR_LOCKS = 1, TASK_STACK = 30
        /// Execution time     fixed
        ///
        /// HISTORY ------------------------------------------------------------------
        ///
        /// </summary>
        public Task<IDebugGetGroupInfoV1Response> GetGroupInfoAsync(ushort contextId, ushort groupId)
        {
            // An unsupported command throws here synchronously, with nothing logged and nothing
            // sent.
            IPiccoloCommand<IDebugGetGroupInfoV1Response> command = CreateCommand(contextId, groupId);
            _logger?.Debug($"Executing DebugGetGroupInfoV1(contextId: {contextId}, groupId: {groupId})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        private IDebugGetGroupInfoV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static IDebugGetGroupInfoV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            DebugGetGroupInfoV1Response response = new DebugGetGroupInfoV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        /// <summary>
        /// The support check comes before argument validation.
        /// </summary>
        public IPiccoloCommand<IDebugGetGroupInfoV1Response> CreateCommand(ushort contextId, ushort groupId)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            // A ushort cannot exceed 0xffff, so these checks never throw.
            contextId.ThrowIfOutOfBounds(nameof(contextId), 0x0, 0xffff);
            groupId.ThrowIfOutOfBounds(nameof(groupId), 0x0, 0xffff);
            _logger?.Debug($"Creating DebugGetGroupInfoV1(contextId: {contextId}, groupId: {groupId})");
            // The programming-lock flag is never assigned, so it is always false.
            return new ExtendedPacketizationPiccoloCommand<IDebugGetGroupInfoV1Response>((PiccoloServiceType) ServiceId, ToBytes(contextId, groupId), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Serializes given values into IReadOnlyCollection of bytes
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ushort contextId, ushort groupId)
        {
            // The request is 6 bytes: 0x17 0x0A, then contextId and groupId, each 2 bytes
            // big-endian. For example, context 1 and group 2 give 17 0A 00 01 00 02.
            var bytes = new List<byte> { CmdId, SubcmdId };
            bytes.AddRange(contextId.ToBigEndianBytes(2));
            bytes.AddRange(groupId.ToBigEndianBytes(2));
            return bytes;
        }

        /// <summary>
        /// Parses data from AID into values.
        /// Bytes argument must be located right after CmdId and CmdSubidId.
        /// </summary>
        /// <param name="bytes">Serialized bytes to parse data from</param>
        /// <param name="remainingBytes">Remaining bytes that were not parsed</param>
        public static (ushort contextId, ushort groupId) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The header bytes and the reads at offsets 2 and 4 assume at least 6 bytes. No length
            // check is made first.
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

            ushort contextId = bytes.GetUInt16(2, true);
            ushort groupId = bytes.GetUInt16(4, true);
            // Bytes beyond the 6-byte request are returned, and exactly 6 bytes yield the shared
            // empty array.
            remainingBytes = bytes.Count > 6 ? bytes.Skip(6) : PiccoloProtocolExtensions.EmptyByteArray;
            return (contextId, groupId);
        }

#endregion
    }
}
