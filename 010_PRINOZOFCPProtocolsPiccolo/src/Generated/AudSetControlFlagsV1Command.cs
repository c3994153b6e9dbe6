namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    
    

    
    

    
    
    
    /// <summary>
    /// Piccolo command &lt;Aud, SetControlFlagsV1&gt;.
    /// 
    /// This control is used to switch of the control flags that instruct the AID to refrain from various operations like Audio generation and DTMP detect.
    /// </summary>
    internal class AudSetControlFlagsV1Command : IAudSetControlFlagsV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Changing control flags needs the programming lock, unlike the other commands here.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        
        /// <summary>
        /// Gets a value indicating whether this command is supported by the AID.
        /// </summary>
        public bool IsSupported { get; }
        
        /// <summary>
        /// Gets the capability bit index (0-255)
        /// </summary>
        public const int CapabilityBitIndex = 4;
        
        /// <summary>
        /// The AudSetControlFlagsV1Command is automatically generated from capabilities in the Piccolo database.
        ///
        /// This control is used to switch of the control flags that instruct the AID to refrain from various operations like Audio generation and DTMP detect.
        /// </summary>
        /// <param name="commandProcessor">the command processor to use to execute the piccolo commands.</param>
        /// <param name="capabilities">the set of capabilities supported by the AID.</param>
        /// <param name="logger">the optional logger to log any debug information to.</param>
        public AudSetControlFlagsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Setting flags is tied to capability index 4, separate from reading them at index 3.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        
        
        /// <summary>
        /// The serviceId value defined in the protocol database for this command.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        
        /// <summary>
        /// The cmdId value defined in the protocol database for this command.
        /// </summary>
        public static byte CmdId { get; } = 0x11;
        
        /// <summary>
        /// The subCmdId value defined in the protocol database for this command.
        /// </summary>
        public static byte SubcmdId { get; } = 0x04;
        

        /// <summary>
        /// Executes command AudSetControlFlagsV1 against the AID.
        ///
        /// This control is used to switch of the control flags that instruct the AID to refrain from various operations like Audio generation and DTMP detect.
        /// </summary>
        /// <param name="controlFlags">The inhibit bits corresponding to:
        ///-inhibit Audio 		Output : this control will prevent the AID from outputing Audio Ouput from the speaker, the same will not have any affect on the telecoil output.
        ///-inhibts Dtmf 		Detection: this control will prevent the AID from detecting DTMP and thereby in prevent TES commands from iniating any action.
        ///-forcedIndicatorLevel   : Force the system to evaluate indicators.
        ///-forceDirectionalityCheck : Force the system to perform Directionality check for directional transition logic.
        /// </param>
        /// <exception cref="PiccoloProtocolCommandException">thrown when there is a problem communicating over the Piccolo protocol.</exception>
        public Task SetControlFlagsAsync(bool setBitsToOne,AudSetControlFlagsV1ControlFlags controlFlags)
        {
            // Creating first means an unsupported device throws before the log line is written.
            var command = CreateCommand(setBitsToOne,controlFlags);
            _logger?.Debug($"Executing AudSetControlFlagsV1(setBitsToOne: {setBitsToOne}, controlFlags: AudSetControlFlagsV1ControlFlags.{controlFlags})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        
        /// <summary>
        /// Creates a command for <c>AudSetControlFlagsV1(setBitsToOne, controlFlags)</c>.
        /// </summary>
        /// <returns>The command that may be used to send to AID for execution.</returns>
        public IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne,AudSetControlFlagsV1ControlFlags controlFlags)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            
            _logger?.Debug($"Creating AudSetControlFlagsV1(setBitsToOne: {setBitsToOne}, controlFlags: AudSetControlFlagsV1ControlFlags.{controlFlags})");
            // Both arguments are encoded into the payload immediately, so later changes to the
            // caller's values have no effect.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(setBitsToOne,controlFlags), _isProgrammingLockRequired);
        }
        
        /// <summary>
        ///  Converts the command to bytes.
        ///
        /// This control is used to switch of the control flags that instruct the AID to refrain from various operations like Audio generation and DTMP detect.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool setBitsToOne, AudSetControlFlagsV1ControlFlags controlFlags)
        {
            var bytes = new List<byte> { CmdId, SubcmdId };
            // Length 3 counts the mode byte and the two flag bytes that follow.
            var len = (byte)0x03;
            bytes.Add(len);
            var b0 = (byte)0;
            // Only bit 0 carries setBitsToOne; the remaining bits of this byte are zero.
            b0 |= setBitsToOne ? (byte)0x01 : (byte)0;
            bytes.Add(b0);
            // The flags go out as two big-endian bytes, so a value of 0x0102 is sent as 0x01 0x02;
            // bits above 16 do not fit.
            bytes.AddRange(((int)controlFlags).ToBigEndianBytes(2));
            return bytes;
        }
        

        /// <summary>
        ///  Extracts member values from the supplied byte array.
        ///
        /// This control is used to switch of the control flags that instruct the AID to refrain from various operations like Audio generation and DTMP detect.
        /// </summary>
        public static (byte length, bool setBitsToOne, AudSetControlFlagsV1ControlFlags controlFlags) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // Only the low four bits of the third byte are taken as the length.
            var length = (byte)(bytes.Array[bytes.Offset + 2] & 0x0F); 
            // A missing mode byte decodes as false.
            var setBitsToOne = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0x01) != 0; 
            // Fewer than six bytes decodes the flags as zero instead of throwing.
            var controlFlags = (AudSetControlFlagsV1ControlFlags) (bytes.Count >= 6 ? bytes.GetUInt16(4, isBigEndian:true) : 0);
            // The id bytes and length byte precede the payload, so the next message starts at
            // length plus three, index 6 for length 3.
            remainingBytes = bytes.Count > length + 3 ?
                bytes.Skip(length + 3) :
                PiccoloProtocolExtensions.EmptyByteArray;
            return (length, setBitsToOne, controlFlags) ;
        }
        
        
        
    }
}
