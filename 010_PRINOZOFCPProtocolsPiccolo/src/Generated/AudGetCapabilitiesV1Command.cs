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
    /// Piccolo command &lt;Aud, GetCapabilitiesV1&gt;.
    /// 
    /// No description was provided.
    /// </summary>
    internal class AudGetCapabilitiesV1Command : IAudGetCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// This command never asks for the programming lock, so it can run without one being held.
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
        public const int CapabilityBitIndex = 1;
        
        /// <summary>
        /// The AudGetCapabilitiesV1Command is automatically generated from capabilities in the Piccolo database.
        ///
        /// No description was provided.
        /// </summary>
        /// <param name="commandProcessor">the command processor to use to execute the piccolo commands.</param>
        /// <param name="capabilities">the set of capabilities supported by the AID.</param>
        /// <param name="logger">the optional logger to log any debug information to.</param>
        public AudGetCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            // Neither argument is checked for null here; a null processor only fails later, when a
            // command is executed.
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is fixed at construction from the capability set, so a later change to that
            // set does not update this flag.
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
        public static byte SubcmdId { get; } = 0x01;
        

        /// <summary>
        /// Executes command AudGetCapabilitiesV1 against the AID.
        ///
        /// No description was provided.
        /// </summary>
        /// <returns>The returned response from the command.</returns>
        /// <exception cref="PiccoloProtocolCommandException">thrown when there is a problem communicating over the Piccolo protocol.</exception>
        public Task<ISet<int>> GetCapabilitiesAsync()
        {
            // CreateCommand runs first so an unsupported command throws before anything is logged
            // or sent.
            var command = CreateCommand();
            _logger?.Debug($"Executing AudGetCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        
        /// <summary>
        /// Creates a command for <c>AudGetCapabilitiesV1()</c>.
        /// </summary>
        /// <returns>The command that may be used to send to AID for execution.</returns>
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            
            _logger?.Debug($"Creating AudGetCapabilitiesV1()");
            // The response decoding is left to the set-of-ints command type, so this class has no
            // decoder of its own.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }
        
        /// <summary>
        ///  Converts the command to bytes.
        ///
        /// No description was provided.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The payload is only the two id bytes, for example 0x11 0x01; the service id travels
            // separately as the service type.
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
            
            // The segment is indexed without a length check, so fewer than two bytes fails with an
            // index error rather than this exception.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // Exactly two bytes yields the shared empty array instead of an empty slice of the
            // input.
            remainingBytes = bytes.Count > 2 ?
                bytes.Skip(2) :
                PiccoloProtocolExtensions.EmptyByteArray;
        }
        
        
        
    }
}
