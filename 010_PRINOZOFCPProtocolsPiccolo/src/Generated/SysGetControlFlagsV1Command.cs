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
    /// SysGetControlFlags command, free of exceptions, that returns the general control parameters for the VCU's
    /// </summary>
    /// <exception cref="PiccoloProtocolCommandException">Thrown when an error occurs in communicating the command to the VCU</exception>
    internal class SysGetControlFlagsV1Command : ISysGetControlFlagsV1Command, IIsSupportedCommand {
        /// <summary>
        /// The capability index corresponding to the feature associated with this command
        /// </summary>
        public const int CapabilityBitIndex = 3;
        /// <summary>
        /// Never assigned, so it stays false and every command built here is sent without requiring
        /// the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// If true, the underlying device supports this command and GetControlFlagsAsync will function; if false, it will throw an exception if called.
        /// </summary>
        public bool IsSupported { get; }
        
        /// <summary>
        /// Construct a new SysGetControlFlagsCommand
        /// </summary>
        /// <seealso cref="SysGetControlFlagsV1Command"/>
        public SysGetControlFlagsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger) {
            // The processor is not null-checked here, so a null value only fails later, when
            // GetControlFlagsAsync runs.
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is fixed once, from the capability set given at construction; the set is not
            // consulted again, so later changes to it are not seen.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Create and execute command to read SysGetControlFlags
        /// </summary>
        /// <seealso cref="ISysGetControlFlagsV1Response"/>
        /// <seealso cref="CreateCommand"/>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when an error occurs in communicating the command to the VCU</exception>
        public Task<ISysGetControlFlagsV1Response> GetControlFlagsAsync() {
            var command = CreateCommand();
            // The logger is optional; every use is null-conditional, so a null logger only turns
            // logging off.
            _logger?.Debug("Executing SysGetControlFlagsV1()");
            // No cancellation token is passed, so the request cannot be cancelled from here.
            return _commandProcessor.ExecuteCommandAsync(command, default(CancellationToken));
        }

        /// <summary>
        /// Instance wrapper that binds this command's logger, so the processor can decode the reply
        /// without knowing about logging.
        /// </summary>
        private ISysGetControlFlagsV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        /// <summary>
        /// Also usable without a command instance, for example to decode captured traffic, which is
        /// why the logger is optional here.
        /// </summary>
        public static ISysGetControlFlagsV1Response
            DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null) {
                
                var response = new SysGetControlFlagsV1Response(responseFromAid, out remainingBytes);
                logger?.Debug($"Decoded {response}");
                return response;
        }
        
        /// <summary>
        /// Create command for SysGetControlFlags for execution
        /// </summary>
        /// <seealso cref="GetControlFlagsAsync"/>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when command is not supported by the underlying device</exception>
        public IPiccoloCommand<ISysGetControlFlagsV1Response> CreateCommand() {
            // Checked on every build, so an unsupported command fails before anything is sent to
            // the device.
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating SysGetControlFlagsV1()");

            // The service byte travels separately from the payload, which holds only the command
            // and subcommand bytes.
            return new ExtendedPacketizationPiccoloCommand<ISysGetControlFlagsV1Response>(
                                        (PiccoloServiceType) ServiceId,
                                        ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }
        
        /// <summary>
        /// Generate byte Collection for SysGetControlFlags command parameters
        /// </summary>
        public static IReadOnlyList<byte> ToBytes() {
            // The payload is exactly two bytes, the command ID followed by the subcommand ID, e.g.
            // 0x10 0x03.
            return new List<byte>
                    {CmdId, SubcmdId};
        }
        
        /// <summary>
        /// Process the beginning of the provided bytes, validating the parameters defining the SysGetControlFlags command
        /// </summary>
        /// <remarks>Use of this command is typically combined with the FromBytes method of the response class using the remainingBytes.</remarks>
        /// <exception cref="PiccoloProtocolCommandException">Thrown if the bytes do not contain a valid command</exception>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            // Reads the first two bytes without checking Count first, so a segment shorter than
            // two bytes fails with an index error rather than a protocol exception.
            if (bytes.Array[bytes.Offset] != CmdId) 
                     throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) 
                     throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // With exactly two bytes there is nothing left, and the shared empty segment is
            // returned instead of a zero-length slice.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
        
        /// <summary>
        /// The service ID assigned to this command protocol
        /// </summary>
        public static byte ServiceId { get; } = 0x02;

        /// <summary>
        /// The command ID assigned to the SysGetControlFlags command protocol
        /// </summary>
        public static byte CmdId { get; } = 0x10;
        
        /// <summary>
        /// The sub command ID assigned to the SysGetControlFlags command protocol
        /// </summary>
        public static byte SubcmdId { get; } = 0x03;


    }
    
}
