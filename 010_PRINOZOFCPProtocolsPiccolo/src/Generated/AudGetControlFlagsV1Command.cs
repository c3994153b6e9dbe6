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
    /// Piccolo command &lt;Aud, GetControlFlagsV1&gt;.
    /// 
    /// This command enables the AID application to inform the AP what control flags are current active on the AID.
    /// </summary>
    internal class AudGetControlFlagsV1Command : IAudGetControlFlagsV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Reading the flags does not need the programming lock; only the set command asks for it.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        
        /// <summary>
        /// Gets a value indicating whether this command is supported by the AID.
        /// </summary>
        public bool IsSupported { get; }
        
        /// <summary>
        /// Gets the capability bit index (0-255)
        /// </summary>
        public const int CapabilityBitIndex = 3;
        
        /// <summary>
        /// The AudGetControlFlagsV1Command is automatically generated from capabilities in the Piccolo database.
        ///
        /// This command enables the AID application to inform the AP what control flags are current active on the AID.
        /// </summary>
        /// <param name="commandProcessor">the command processor to use to execute the piccolo commands.</param>
        /// <param name="capabilities">the set of capabilities supported by the AID.</param>
        /// <param name="logger">the optional logger to log any debug information to.</param>
        public AudGetControlFlagsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // A capability set without index 3 makes every later CreateCommand call throw.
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
        public static byte SubcmdId { get; } = 0x03;
        

        /// <summary>
        /// Executes command AudGetControlFlagsV1 against the AID.
        ///
        /// This command enables the AID application to inform the AP what control flags are current active on the AID.
        /// </summary>
        /// <returns>The returned response from the command.</returns>
        /// <exception cref="PiccoloProtocolCommandException">thrown when there is a problem communicating over the Piccolo protocol.</exception>
        public Task<IAudGetControlFlagsV1Response> GetControlFlagsAsync()
        {
            // Building the command first means an unsupported device throws synchronously, before
            // the task is created.
            var command = CreateCommand();
            _logger?.Debug($"Executing AudGetControlFlagsV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        /// <summary>
        /// This instance wrapper lets the decoder passed to the command carry this object's logger.
        /// </summary>
        private IAudGetControlFlagsV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Static so a response can be decoded from captured bytes without a command instance or a
        /// device; the logger is optional.
        /// </summary>
        public static IAudGetControlFlagsV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new AudGetControlFlagsV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }
        
        /// <summary>
        /// Creates a command for <c>AudGetControlFlagsV1()</c>.
        /// </summary>
        /// <returns>The command that may be used to send to AID for execution.</returns>
        public IPiccoloCommand<IAudGetControlFlagsV1Response> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            
            _logger?.Debug($"Creating AudGetControlFlagsV1()");
            // The service id byte is cast straight to the service type enum, so it must match a
            // value of that enum.
            return new ExtendedPacketizationPiccoloCommand<IAudGetControlFlagsV1Response>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }
        
        /// <summary>
        ///  Converts the command to bytes.
        ///
        /// This command enables the AID application to inform the AP what control flags are current active on the AID.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte> { CmdId, SubcmdId };
            return bytes;
        }
        

        /// <summary>
        ///  Extracts member values from the supplied byte array.
        ///
        /// This command enables the AID application to inform the AP what control flags are current active on the AID.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            
            // There is no count check before indexing; a segment shorter than two bytes throws an
            // index error.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // Any bytes after the two id bytes are handed back to the caller as remaining bytes.
            remainingBytes = bytes.Count > 2 ?
                bytes.Skip(2) :
                PiccoloProtocolExtensions.EmptyByteArray;
        }
        
        
        
    }
}
