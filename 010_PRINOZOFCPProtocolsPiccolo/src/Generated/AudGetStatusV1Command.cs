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
    /// Piccolo command &lt;Aud, GetStatusV1&gt;.
    /// 
    /// This command enables the AID application to inform the AP what actions are active or pending on the AID.
    /// </summary>
    internal class AudGetStatusV1Command : IAudGetStatusV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Status reads need no programming lock.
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
        public const int CapabilityBitIndex = 2;
        
        /// <summary>
        /// The AudGetStatusV1Command is automatically generated from capabilities in the Piccolo database.
        ///
        /// This command enables the AID application to inform the AP what actions are active or pending on the AID.
        /// </summary>
        /// <param name="commandProcessor">the command processor to use to execute the piccolo commands.</param>
        /// <param name="capabilities">the set of capabilities supported by the AID.</param>
        /// <param name="logger">the optional logger to log any debug information to.</param>
        public AudGetStatusV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Status support is tied to capability index 2.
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
        public static byte SubcmdId { get; } = 0x02;
        

        /// <summary>
        /// Executes command AudGetStatusV1 against the AID.
        ///
        /// This command enables the AID application to inform the AP what actions are active or pending on the AID.
        /// </summary>
        /// <returns>The returned response from the command.</returns>
        /// <exception cref="PiccoloProtocolCommandException">thrown when there is a problem communicating over the Piccolo protocol.</exception>
        public Task<IAudGetStatusV1Response> GetStatusAsync()
        {
            // Unsupported devices throw here before any logging or sending.
            var command = CreateCommand();
            _logger?.Debug($"Executing AudGetStatusV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        /// <summary>
        /// Wraps the static decoder so the command processor's decode uses this instance's logger.
        /// </summary>
        private IAudGetStatusV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Usable on stored response bytes without a device; pass a logger to trace the decoded
        /// values.
        /// </summary>
        public static IAudGetStatusV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new AudGetStatusV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }
        
        /// <summary>
        /// Creates a command for <c>AudGetStatusV1()</c>.
        /// </summary>
        /// <returns>The command that may be used to send to AID for execution.</returns>
        public IPiccoloCommand<IAudGetStatusV1Response> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            
            _logger?.Debug($"Creating AudGetStatusV1()");
            // The response is decoded by ResponseDecoder when the reply arrives.
            return new ExtendedPacketizationPiccoloCommand<IAudGetStatusV1Response>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }
        
        /// <summary>
        ///  Converts the command to bytes.
        ///
        /// This command enables the AID application to inform the AP what actions are active or pending on the AID.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The request carries no arguments, only the id pair 0x11 0x02.
            var bytes = new List<byte> { CmdId, SubcmdId };
            return bytes;
        }
        

        /// <summary>
        ///  Extracts member values from the supplied byte array.
        ///
        /// This command enables the AID application to inform the AP what actions are active or pending on the AID.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            
            // A segment shorter than two bytes throws an index error before these checks can
            // report.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // With exactly two bytes the shared empty array is returned.
            remainingBytes = bytes.Count > 2 ?
                bytes.Skip(2) :
                PiccoloProtocolExtensions.EmptyByteArray;
        }
        
        
        
    }
}
