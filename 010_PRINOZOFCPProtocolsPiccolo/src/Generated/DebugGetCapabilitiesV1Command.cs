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
    ///DebugGetCapabilitiesV1
    ///    (OUT: u8 * pbCapabilityContainer,
    ///       OUT: u8 * pbCapabilityContainerLen);
    ///
    /// DESCRIPTION -------------------------------------------------------------
    ///
    /// Gets information about LPI capabilities.
    ///
    ///  1. Range field      2. Preset       3. Step         4. DU                5. Ramp_signal_1 or Ramp_signal_2
    ///     value               default         size            resolution           per unit                                    
    ///     (Pout)              amplitude       (mV, MHz)
    ///                         (mVp, mHz)
    /// < min - max >            0 or           50 / 100        1 full step
    ///50 - 500 mVp              50 / 0         > 50 / 100      50 steps                1234                1 [HW(01b)]
    ///100 - 900 mVp             100 / 0        50 / 100        ---"---                 3210                2 [HW(02b)]
    ///250 - 2400 mVp            250 / 0        100 / 200       ---"---                 3210                3 [HW(03b)]
    ///500 - 4000 mVp            500 / 0        100 / 200       ---"---                 3210                4 [HW(04b)]
    ///53 - 530 mVp              53 / 0         53 / 106        ---"---                 HWDU(04b)           5 [HW(05b)]
    ///106 - 954 mV              106 / 0        53 / 106        ---"---                 HWDU(04b)           6 [DC(00b)]
    ///265 - 2.540 Vp            265 / 0        106 / 212       ---"---                 HWDU(04b)           7 [DC(01b)]
    ///530 - 4.240 V             530 / 0        106 / 212       ---"---                 HWDU(04b)           8 [DC(02b)]
    ///
    /// ARGUMENTS ---------------------------------------------------------------
    ///
    ///   pbCapabilityContainer     Address of t232aLpiapi_MultiDriveConfiguration
    ///                             structure in HOST memory.
    ///   pbCapablityContainerLen   Pointer to the actual length of capability container.
    ///
    /// RETURN VALUE-------------------------------------------------------------
    ///
    ///   tresult             T_SUCCESS Returned when function Completed successfully.
    ///
    ///                       T_ERROR_FAIL An error occurred during function execution.
    ///
    /// ERROR CODES --------------------------------------------------------------
    ///
    /// T_ERROR_FAIL
    ///   Communication with ifac failed.
    ///   Error occurred while reading cofigurationData.
    ///   Required argument is an empty pointer.
    ///   Given capability is not bit from range &lt;0;31&gt;.
    ///
    /// ENVIRONMENT --------------------------------------------------------------
    ///
    /// Hardware           EAPC
    /// Firmware           DBG_CMD specification
    /// Memory restriction 24 bytes in AID memory
    /// Multitasking       -
    /// Reentrancy         INTR_LOCKS = 1, TASK_STACK = 30
    /// Execution time     fixed
    ///
    /// HISTORY ------------------------------------------------------------------
    ///
    ///&lt;/ufm:user_func_header&gt;
    ///
    /// </summary>
    internal class DebugGetCapabilitiesV1Command : IDebugGetCapabilitiesV1Command, IIsSupportedCommand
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
        public static byte SubcmdId { get; } = 0x01;

        /// <summary>
        /// Bit index to use in DebugGetCapabilitiesV1 to verify capability
        /// </summary>
        public const int CapabilityBitIndex = 1;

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
        public DebugGetCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            // The processor and logger are stored, but _isProgrammingLockRequired is never
            // assigned here, so every command this class builds passes its default value of false.
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is decided once, at construction, from the capability set passed in; later
            // changes to that set do not affect this instance. The literal 0x01 equals
            // CapabilityBitIndex, so keep the two in step if either changes.
            IsSupported = capabilities.Contains(0x01);
        }

#endregion

#region methods

        /// <summary>
        /// 
        ///RETURN VALUE-------------------------------------------------------------
        ///
        ///   tresult             T_SUCCESS Returned when function Completed successfully.
        ///
        ///                       T_ERROR_FAIL An error occurred during function execution.
        ///
        /// </summary>
        public Task<ISet<int>> GetCapabilitiesAsync()
        {
            // CreateCommand runs before anything is logged or sent, so an unsupported command
            // throws synchronously from this method rather than through a faulted task.
            IPiccoloCommand<ISet<int>> command = CreateCommand();
            _logger?.Debug("Executing DebugGetCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            // Commands are refused here before any bytes are built, so callers should check
            // IsSupported first to avoid the exception.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug("Creating DebugGetCapabilitiesV1()");
            // The reply is decoded by ExtendedPacketizationPiccoloCommandReturningSetOfInts
            // instead of a ResponseDecoder from this class, which is why no response type exists
            // for this command.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType) ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Serializes given values into IReadOnlyCollection of bytes
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The request is just the two header bytes, 0x17 0x01, and carries no arguments.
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
            // This indexes the backing array directly, so a segment shorter than two bytes throws
            // IndexOutOfRangeException instead of the protocol exception.
            if (bytes.Array[bytes.Offset] != CmdId)
            	throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            	throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            
            // Anything after the two header bytes is handed back untouched. A segment of exactly
            // two bytes returns the shared empty array, not a zero-length slice of the input.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }

#endregion
    }
}
