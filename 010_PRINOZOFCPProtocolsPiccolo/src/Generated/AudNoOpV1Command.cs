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
    /// Piccolo command &lt;Aud, NoOpV1&gt;.
    /// 
    /// No description was provided.
    /// </summary>
    internal class AudNoOpV1Command : IAudNoOpV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// A no-op does not need the programming lock.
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
        public const int CapabilityBitIndex = 0;
        
        /// <summary>
        /// The AudNoOpV1Command is automatically generated from capabilities in the Piccolo database.
        ///
        /// No description was provided.
        /// </summary>
        /// <param name="commandProcessor">the command processor to use to execute the piccolo commands.</param>
        /// <param name="capabilities">the set of capabilities supported by the AID.</param>
        /// <param name="logger">the optional logger to log any debug information to.</param>
        public AudNoOpV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Capability index 0 decides support; without it even this keep-alive throws.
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
        public static byte SubcmdId { get; } = 0x00;
        

        /// <summary>
        /// Executes command AudNoOpV1 against the AID.
        ///
        /// No description was provided.
        /// </summary>
        /// <exception cref="PiccoloProtocolCommandException">thrown when there is a problem communicating over the Piccolo protocol.</exception>
        public Task NoOpAsync()
        {
            // Failure from an unsupported command surfaces here as a thrown exception, not a
            // faulted task.
            var command = CreateCommand();
            _logger?.Debug($"Executing AudNoOpV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        
        /// <summary>
        /// Creates a command for <c>AudNoOpV1()</c>.
        /// </summary>
        /// <returns>The command that may be used to send to AID for execution.</returns>
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            
            _logger?.Debug($"Creating AudNoOpV1()");
            // The null-response command type means the caller receives no data, only completion.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }
        
        /// <summary>
        ///  Converts the command to bytes.
        ///
        /// No description was provided.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The request is only 0x11 0x00.
            var bytes = new List<byte> { CmdId, SubcmdId };
            return bytes;
        }
        

        /// <summary>
        ///  Extracts member values from the supplied byte array.
        ///
        /// No description was provided.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            
            // No count check comes before indexing, so short input throws an index error.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // Extra bytes after the id pair are returned for the caller to parse.
            remainingBytes = bytes.Count > 2 ?
                bytes.Skip(2) :
                PiccoloProtocolExtensions.EmptyByteArray;
        }
        
        
        
    }
}
