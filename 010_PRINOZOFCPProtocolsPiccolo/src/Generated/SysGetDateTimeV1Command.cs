using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
    /// <summary>
    /// SysGetDateTime command, free of exceptions, that gets the current Date from the AID.
    /// </summary>
    /// <exception cref="PiccoloProtocolCommandException">Thrown when an error occurs in communicating the command to the VCU</exception>
    internal class SysGetDateTimeV1Command : ISysGetDateTimeV1Command, IIsSupportedCommand {
        /// <summary>
        /// The capability index corresponding to the feature associated with this command
        /// </summary>
        public const int CapabilityBitIndex = 58;
        /// <summary>
        /// Never assigned, so it stays false and the date request never requires the programming
        /// lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// If true, the underlying device supports this command and GetDateTimeAsync will function; if false, it will throw an exception if called.
        /// </summary>
        public bool IsSupported { get; }
        
        /// <summary>
        /// Construct a new SysGetDateTimeCommand
        /// </summary>
        /// <seealso cref="SysGetDateTimeV1Command"/>
        public SysGetDateTimeV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger) {
            // The processor is not checked for null; a null value only fails when the command is
            // executed.
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Capability 58 is read once here; later changes to the set have no effect.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Create and execute command to read SysGetDateTime
        /// </summary>
        /// <seealso cref="ISysGetDateTimeV1Response"/>
        /// <seealso cref="CreateCommand"/>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when an error occurs in communicating the command to the VCU</exception>
        public Task<ISysGetDateTimeV1Response> GetDateTimeAsync() {
            var command = CreateCommand();
            // The logger may be null; each use is null-conditional, so no logging happens then.
            _logger?.Debug("Executing SysGetDateTimeV1()");
            // Runs with CancellationToken.None, so the caller cannot abort the request.
            return _commandProcessor.ExecuteCommandAsync(command, default(CancellationToken));
        }

        /// <summary>
        /// Binds the instance logger so the processor can decode the reply through a plain
        /// delegate.
        /// </summary>
        private ISysGetDateTimeV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        /// <summary>
        /// Static, so replies can be decoded without a command or a capability set.
        /// </summary>
        public static ISysGetDateTimeV1Response
            DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null) {
                
                var response = new SysGetDateTimeV1Response(responseFromAid, out remainingBytes);
                logger?.Debug($"Decoded {response}");
                return response;
        }
        
        /// <summary>
        /// Create command for SysGetDateTime for execution
        /// </summary>
        /// <seealso cref="GetDateTimeAsync"/>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when command is not supported by the underlying device</exception>
        public IPiccoloCommand<ISysGetDateTimeV1Response> CreateCommand() {
            // Throws before any traffic when capability 58 is absent.
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating SysGetDateTimeV1()");

            // The service ID is cast to the enum and sent apart from the two-byte payload.
            return new ExtendedPacketizationPiccoloCommand<ISysGetDateTimeV1Response>(
                                        (PiccoloServiceType) ServiceId,
                                        ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }
        
        /// <summary>
        /// Generate byte Collection for SysGetDateTime command parameters
        /// </summary>
        public static IReadOnlyList<byte> ToBytes() {
            // The payload is the command ID then the subcommand ID, 0x10 0x21. Only the subcommand
            // differs from SysGetControlFlags.
            return new List<byte>
                    {CmdId, SubcmdId};
        }
        
        /// <summary>
        /// Process the beginning of the provided bytes, validating the parameters defining the SysGetDateTime command
        /// </summary>
        /// <remarks>Use of this command is typically combined with the FromBytes method of the response class using the remainingBytes.</remarks>
        /// <exception cref="PiccoloProtocolCommandException">Thrown if the bytes do not contain a valid command</exception>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            // Indexes the first two bytes without a Count check, so a short segment gives an index
            // error, not a protocol exception.
            if (bytes.Array[bytes.Offset] != CmdId) 
                     throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) 
                     throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // Bytes after the two-byte header are handed back for the response decoder.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
        
        /// <summary>
        /// The service ID assigned to this command protocol
        /// </summary>
        public static byte ServiceId { get; } = 0x02;

        /// <summary>
        /// The command ID assigned to the SysGetDateTime command protocol
        /// </summary>
        public static byte CmdId { get; } = 0x10;
        
        /// <summary>
        /// The sub command ID assigned to the SysGetDateTime command protocol
        /// </summary>
        public static byte SubcmdId { get; } = 0x21;


    }
    
}
