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
    /// NAME: DebugGetEnumInfoV1
    ///
    /// DESCRIPTION -------------------------------------------------------------
    ///
    /// Gets enum
    ///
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
    internal class DebugGetEnumInfoV1Command : IDebugGetEnumInfoV1Command, IIsSupportedCommand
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
        public static byte SubcmdId { get; } = 0x09;

        /// <summary>
        /// Bit index to use in DebugGetEnumInfoV1 to verify capability
        /// </summary>
        public const int CapabilityBitIndex = 9;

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
        public DebugGetEnumInfoV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // The literal 0x09 duplicates CapabilityBitIndex and SubcmdId.
            IsSupported = capabilities.Contains(0x09);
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
        public Task<IDebugGetEnumInfoV1Response> GetEnumInfoAsync(ushort contextId, ushort parameterId, ushort enumItemId)
        {
            // Unsupported commands throw synchronously here, before logging and before execution.
            IPiccoloCommand<IDebugGetEnumInfoV1Response> command = CreateCommand(contextId, parameterId, enumItemId);
            _logger?.Debug($"Executing DebugGetEnumInfoV1(contextId: {contextId}, parameterId: {parameterId}, enumItemId: {enumItemId})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        private IDebugGetEnumInfoV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static IDebugGetEnumInfoV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            DebugGetEnumInfoV1Response response = new DebugGetEnumInfoV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        /// <summary>
        /// Support is checked before the argument checks, so an unsupported device reports "not
        /// supported" even when the arguments are valid.
        /// </summary>
        public IPiccoloCommand<IDebugGetEnumInfoV1Response> CreateCommand(ushort contextId, ushort parameterId, ushort enumItemId)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            // A ushort always lies within 0..0xffff, so these checks never throw.
            contextId.ThrowIfOutOfBounds(nameof(contextId), 0x0, 0xffff);
            parameterId.ThrowIfOutOfBounds(nameof(parameterId), 0x0, 0xffff);
            enumItemId.ThrowIfOutOfBounds(nameof(enumItemId), 0x0, 0xffff);
            _logger?.Debug($"Creating DebugGetEnumInfoV1(contextId: {contextId}, parameterId: {parameterId}, enumItemId: {enumItemId})");
            // _isProgrammingLockRequired is never assigned in this class, so the command goes out
            // with false.
            return new ExtendedPacketizationPiccoloCommand<IDebugGetEnumInfoV1Response>((PiccoloServiceType) ServiceId, ToBytes(contextId, parameterId, enumItemId), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Serializes given values into IReadOnlyCollection of bytes
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ushort contextId, ushort parameterId, ushort enumItemId)
        {
            // Layout is 8 bytes: 0x17 0x09, then contextId, parameterId and enumItemId, each 2
            // bytes big-endian. For example, context 1, parameter 2 and item 3 give 17 09 00 01 00
            // 02 00 03.
            var bytes = new List<byte> { CmdId, SubcmdId };
            bytes.AddRange(contextId.ToBigEndianBytes(2));
            bytes.AddRange(parameterId.ToBigEndianBytes(2));
            bytes.AddRange(enumItemId.ToBigEndianBytes(2));
            return bytes;
        }

        /// <summary>
        /// Parses data from AID into values.
        /// Bytes argument must be located right after CmdId and CmdSubidId.
        /// </summary>
        /// <param name="bytes">Serialized bytes to parse data from</param>
        /// <param name="remainingBytes">Remaining bytes that were not parsed</param>
        public static (ushort contextId, ushort parameterId, ushort enumItemId) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

            // The 16-bit fields are read big-endian at offsets 2, 4 and 6, matching ToBytes. Input
            // shorter than 8 bytes is not guarded by this method.
            ushort contextId = bytes.GetUInt16(2, true);
            ushort parameterId = bytes.GetUInt16(4, true);
            ushort enumItemId = bytes.GetUInt16(6, true);
            remainingBytes = bytes.Count > 8 ? bytes.Skip(8) : PiccoloProtocolExtensions.EmptyByteArray;
            return (contextId, parameterId, enumItemId);
        }

#endregion
    }
}
