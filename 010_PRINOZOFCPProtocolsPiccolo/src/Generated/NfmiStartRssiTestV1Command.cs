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
    /// Provides functionality that allows the user to process NfmiStartRssiTestV1 commands.
    /// </summary>
    /// <remarks>This class is auto-generated, do not change it</remarks>
    internal class NfmiStartRssiTestV1Command : INfmiStartRssiTestV1Command, IIsSupportedCommand
    {
        #region Fields

        /// <summary>
        /// Never null-checked; a null processor fails only when the command is executed.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// The logger may be null; every use goes through the null-conditional operator.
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
        public static byte SubcmdId { get; } = 8;

        /// <summary>
        /// The command added to the capabilities response
        /// </summary>
        /// <remarks>
        /// Capabilities are listed from most significant bit first, within a byte.  The first
        /// byte in the response holds capabilities 0..7 where capability 0 is most significant.
        /// </remarks>
        public const int CapabilityBitIndex = 8;

        /// <summary>
        /// Passed on every created command, so this command always runs under the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the command
        /// </summary>
        public NfmiStartRssiTestV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            // The capability set is read once below and not kept, so later changes to it do not
            // affect IsSupported.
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
        public Task StartRssiTestAsync()
        {
            // CreateCommand runs before the log call, so an unsupported command throws here before
            // anything is logged or sent.
            var command = CreateCommand();
            _logger?.Debug("Executing NfmiStartRssiTestV1()");

            // The returned task ends when the processor finishes the command; no response data is
            // expected, because the command is built with a null response.
            return _commandProcessor.ExecuteCommandAsync(command); 
        }

        /// <summary>
        /// Prepares a command object
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // IsSupported is fixed at construction, so this check reflects the capabilities passed
            // in then, not a fresh query of the device.
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported", null);

            _logger?.Debug("Creating NfmiStartRssiTestV1()");

            // The payload is only the two identifier bytes, and the command always asks for the
            // programming lock because the flag is a constant true.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Serializes this command to its byte representation
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            // Wire form is exactly two bytes, command then subcommand: [20, 8]. No arguments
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
