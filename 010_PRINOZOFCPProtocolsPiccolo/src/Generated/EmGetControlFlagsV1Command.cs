using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Emergency Management Service V1
    /// <para> </para>
    /// <para>Command group 11, command index 3 (service 2, function (command) 24, sub function (subcommand) 3)</para>
    /// </summary>
    /// <remarks>Command 2 / 24 / 3</remarks>
    internal partial class EmGetControlFlagsV1Command : IEmGetControlFlagsV1Command, IIsSupportedCommand
    {
        #region Fields

        /// <summary>
        /// Bit position of this command in the capability set; the constructor tests the literal 3,
        /// so keep both in step.
        /// </summary>
        public const int CapabilityBitIndex = 3;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        #endregion

        #region Properties

        /// <summary>
        /// Indicates whether the accessory supports this command
        /// </summary>
        public bool IsSupported { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EmGetControlFlagsV1Command" />.
        /// </summary>
        /// <param name="commandProcessor">Piccolo command processor</param>
        /// <param name="capabilities">AID capabilities</param>
        /// <param name="logger">Logger</param>
        public EmGetControlFlagsV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Support is fixed at construction from the capabilities given here.
            IsSupported = capabilities.Contains(3);
        }

        #endregion

        #region Methods

        /// <summary>
        /// <para>Returns a copy of the control flag from the emergency management runtime instance.</para>
        /// <para>Contextual Summary</para>
        /// <para>Command 2 / 24 / 3</para>
        /// <para>Service: 2</para>
        /// <para>Command: 24</para>
        /// <para>Subcommand: 3</para>
        /// </summary>
        public Task<IEmGetControlFlagsV1Response> GetControlFlagsAsync()
        {
            // CreateCommand throws before anything is logged or queued when the command is
            // unsupported.
            var cmd = CreateCommand();

            _logger?.Debug("Executing EmGetControlFlagsV1()");

            return _commandProcessor.ExecuteCommandAsync(cmd);
        }

        /// <summary>
        /// Response decoding and transformation for the contextual knowledge of the command to obscure the underlying
        /// piccolo protocol.
        /// </summary>
        private IEmGetControlFlagsV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // Instance wrapper so the command can pass a decoder that logs through this command's
            // logger.
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Decode collection of bytes
        /// </summary>
        /// <param name="responseFromAid">Bytes from accessory to decode</param>
        /// <param name="remainingBytes">Remaining bytes post decoding</param>
        /// <param name="logger">Logger for debug output</param>
        public static IEmGetControlFlagsV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // The response constructor does the decoding and range checks, so malformed data
            // throws here, before anything is logged.
            var decodedResponse = new EmGetControlFlagsV1Response(responseFromAid, out remainingBytes);

            logger?.Debug($"Decoded {decodedResponse}");

            return decodedResponse;
        }

        /// <summary>
        /// <para>Creates a new instance of <see cref="IPiccoloCommand{T}" /> to get control flags from the Emergency
        /// Management service.</para>
        /// </summary>
        /// <returns>Command ready for enqueing</returns>
        /// <exception cref="PiccoloProtocolCommandException">
        /// Thrown when command is not supported
        /// </exception>
        public IPiccoloCommand<IEmGetControlFlagsV1Response> CreateCommand()
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");

            _logger?.Debug("Creating EmGetControlFlagsV1()");

            // The decoder delegate is handed to the command and runs on the accessory's reply,
            // leaving any bytes past the response in remainingBytes.
            return new ExtendedPacketizationPiccoloCommand<IEmGetControlFlagsV1Response>(
                (PiccoloServiceType)ServiceId,
                ToBytes(),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }

        #endregion
    }
}
