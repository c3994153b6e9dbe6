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
    /// NAME: DebugGetControlFlagsV1
    ///
    /// DESCRIPTION -------------------------------------------------------------
    ///
    /// This command gets settings about control flags caused by DebugSendRampV1, DebugSendTreeV and DebugSendTreeAddressedV (e.g. hard inhibit before sending data over the link, ...)
    ///
    ///
    /// ARGUMENTS ---------------------------------------------------------------
    ///
    ///   None       
    ///
    /// RETURN VALUE-------------------------------------------------------------
    ///
    /// DebugCommand | SubCommand | Inhibit    | Force
    /// 23           | 03         | 0x00/0x01  | 0x00/0x01
    ///
    /// Inhibit: 0x00 -&gt; Do not send hard inhibit over the link before sending any data
    /// Inhibit: 0x01 -&gt; Send hard inhibit over the link before sending any data
    ///
    /// Force: 0x00 -&gt; In  DebugSendRampV1, some form of error correction checking is performed to identify whether a ramping loss has occurred. If the checking indicates ramping status incoherency then the ramp will be resent.
    ///
    /// Force: 0x01 -&gt; No error correction is made by the AID-software after ramping.
    ///
    /// ERROR CODES --------------------------------------------------------------
    ///
    ///   As defined in Piccolo Supervisor specification, section 17.6.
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
    internal class DebugGetControlFlagsV1Command : IDebugGetControlFlagsV1Command, IIsSupportedCommand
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
        public static byte SubcmdId { get; } = 0x03;

        /// <summary>
        /// Bit index to use in DebugGetControlFlagsV1 to verify capability
        /// </summary>
        public const int CapabilityBitIndex = 3;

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
        public DebugGetControlFlagsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // 0x03 matches both CapabilityBitIndex and SubcmdId. Support is fixed for the lifetime
            // of this object.
            IsSupported = capabilities.Contains(0x03);
        }

#endregion

#region methods

        /// <summary>
        /// 
        ///RETURN VALUE-------------------------------------------------------------
        ///
        /// DebugCommand | SubCommand | Inhibit    | Force
        /// 23           | 03         | 0x00/0x01  | 0x00/0x01
        ///
        /// Inhibit: 0x00 -&gt; Do not send hard inhibit over the link before sending any data
        /// Inhibit: 0x01 -&gt; Send hard inhibit over the link before sending any data
        ///
        /// Force: 0x00 -&gt; In  DebugSendRampV1, some form of error correction checking is performed to identify whether a ramping loss has occurred. If the checking indicates ramping status incoherency then the ramp will be resent.
        ///
        /// Force: 0x01 -&gt; No error correction is made by the AID-software after ramping.
        ///
        /// </summary>
        public Task<IDebugGetControlFlagsV1Response> GetControlFlagsAsync()
        {
            // An unsupported command throws here synchronously, before the log line, and nothing
            // reaches the processor.
            IPiccoloCommand<IDebugGetControlFlagsV1Response> command = CreateCommand();
            _logger?.Debug("Executing DebugGetControlFlagsV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// This instance wrapper exists so the processor can decode with this command's logger. The
        /// static DecodeResponseFromAid stays usable without an instance.
        /// </summary>
        private IDebugGetControlFlagsV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// remainingBytes comes from the response constructor, so the processor receives whatever
        /// follows the length-prefixed reply block.
        /// </summary>
        public static IDebugGetControlFlagsV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            DebugGetControlFlagsV1Response response = new DebugGetControlFlagsV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        public IPiccoloCommand<IDebugGetControlFlagsV1Response> CreateCommand()
        {
            // The support check runs first so that an unsupported device never gets a request
            // queued.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug("Creating DebugGetControlFlagsV1()");
            // _isProgrammingLockRequired is never set in this class, so it is always false here.
            return new ExtendedPacketizationPiccoloCommand<IDebugGetControlFlagsV1Response>((PiccoloServiceType) ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Serializes given values into IReadOnlyCollection of bytes
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The request holds only the header, 0x17 0x03, because this command takes no
            // arguments.
            return new List<byte> { CmdId, SubcmdId };
        }

        /// <summary>
        /// Parses data from AID into values.
        /// Bytes argument must be located right after CmdId and CmdSubidId.
        /// </summary>
        /// <param name="bytes">Serialized bytes to parse data from</param>
        /// <param name="remainingBytes">Remaining bytes that were not parsed</param>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The first two bytes are read without checking Count, so input shorter than two bytes
            // fails with an index error.
            if (bytes.Array[bytes.Offset] != CmdId)
            	throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            	throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            
            // A segment of exactly two bytes yields the shared empty array.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }

#endregion
    }
}
