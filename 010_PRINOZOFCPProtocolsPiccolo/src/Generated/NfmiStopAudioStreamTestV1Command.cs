using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #region Command / Response Interface

    /// <summary>
    /// Provides functionality that allows the user to process NfmiStopAudioStreamTestV1 commands.
    /// </summary>
    /// <remarks>This class is auto-generated, do not change it</remarks>
    internal class NfmiStopAudioStreamTestV1Command : INfmiStopAudioStreamTestV1Command, IIsSupportedCommand
    {
        #region Fields

        /// <summary>
        /// Not null-checked; a null processor fails only when the command is executed.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Optional; every use is null-conditional.
        /// </summary>
        private readonly ICategorizedLogger _logger;

        #endregion
        #region Properties

        /// <summary>
        /// A value indicating whether the current command is supported on the connected device
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// The service identifier
        /// </summary>
        public static byte ServiceId { get; } = 2;

        /// <summary>
        /// The command identifier
        /// </summary>
        public static byte CmdId { get; } = 20;

        /// <summary>
        /// The subcommand identifier
        /// </summary>
        public static byte SubcmdId { get; } = 11;

        /// <summary>
        /// The command added to the capabilities response
        /// </summary>
        /// <remarks>
        /// Capabilities are listed from most significant bit first, within a byte.  The first
        /// byte in the response holds capabilities 0..7 where capability 0 is most significant.
        /// </remarks>
        public const int CapabilityBitIndex = 11;

        /// <summary>
        /// A constant true, so every command created here requires the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the command
        /// </summary>
        public NfmiStopAudioStreamTestV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            // The capabilities set is only read below, never stored.
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Based on the device's capabilities response, we know whether this command is supported or not
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Execute the command and expect a result
        /// </summary>
        public Task StopAudioStreamTestAsync()
        {
            // CreateCommand runs first, so an unsupported command throws before the log line or
            // any send.
            var command = CreateCommand();
            _logger?.Debug("Executing NfmiStopAudioStreamTestV1()");

            // Completion means the processor finished the command; there is no response payload to
            // read.
            return _commandProcessor.ExecuteCommandAsync(command); 
        }

        /// <summary>
        /// Prepares a command object
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // Support was decided once from the capability set given to the constructor.
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported", null);

            _logger?.Debug("Creating NfmiStopAudioStreamTestV1()");

            // Sent under the programming lock because the flag below is a constant true.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Serializes this command to its byte representation
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            // Wire form is exactly two bytes, command then subcommand: [20, 11]. No arguments
            // follow.
            return new List<byte>
            {
                CmdId,
                SubcmdId
            };
        }

        /// <summary>
        /// Deserializes this command from its byte representation
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // cmdId should match, otherwise use a different factory method to create the type
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value", null);

            // subcmdId should match, otherwise use a different factory method to create the type
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException($"Unexpected subcmdId value", null);

            // This is the read pointer used while decoding the command
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray; 
        }

        #endregion
    }
    #endregion
}
