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
    /// <para>Command group 11, command index 1 (service 2, function (command) 24, sub function (subcommand) 1)</para>
    /// </summary>
    /// <remarks>Command 2 / 24 / 1</remarks>
    internal partial class EmGetCapabilitiesV1Command : IEmGetCapabilitiesV1Command, IIsSupportedCommand
    {
        #region Fields

        /// <summary>
        /// Bit position of this command in the accessory's capability set; the constructor tests
        /// the literal 1 rather than this constant, so the two must be changed together.
        /// </summary>
        public const int CapabilityBitIndex = 1;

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
        /// Initializes a new instance of the <see cref="EmGetCapabilitiesV1Command" />.
        /// </summary>
        /// <param name="commandProcessor">Piccolo command processor</param>
        /// <param name="capabilities">AID capabilities</param>
        /// <param name="logger">Logger</param>
        public EmGetCapabilitiesV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Support is decided once, from the capability set passed in; later changes to that
            // set do not update IsSupported.
            IsSupported = capabilities.Contains(1);
        }

        #endregion

        #region Methods

        /// <summary>
        /// <para>Get Capabilities Version 1</para>
        /// <para>Returns the capabilities of the Emergency Management service in pairs of bytes, one byte representing
        /// the command group for which the capability is applicable, and the second representing the command index
        /// within the specified command group for which the capability pertains.  This command is provided as a service
        /// protocol baseline capability without exception; it is not optional.</para>
        /// <para>Contextual Summary</para>
        /// <para>Command 2 / 24 / 1</para>
        /// <para>Service: 2</para>
        /// <para>Command: 24</para>
        /// <para>Subcommand: 1</para>
        /// </summary>
        public Task<ISet<int>> GetCapabilitiesAsync()
        {
            var cmd = CreateCommand();

            _logger?.Debug("Executing EmGetCapabilitiesV1()");

            // The returned task completes when the processor finishes the exchange; the support
            // check in CreateCommand runs first, so an unsupported command throws synchronously
            // instead of faulting the task.
            return _commandProcessor.ExecuteCommandAsync(cmd);
        }

        /// <summary>
        /// <para>Creates a new instance of <see cref="IPiccoloCommand{T}" /> to get capabilities from the Emergency
        /// Management service.</para>
        /// </summary>
        /// <returns>Command ready for enqueing</returns>
        /// <exception cref="PiccoloProtocolCommandException">
        /// Thrown when command is not supported
        /// </exception>
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            // Every command in this service refuses to build when the accessory did not report the
            // matching capability, so nothing is sent that it cannot answer.
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");

            _logger?.Debug("Creating EmGetCapabilitiesV1()");

            // The packet carries only the two bytes from ToBytes; the service id travels
            // separately and the set-of-ints command type does the response decoding.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
                (PiccoloServiceType)ServiceId,
                ToBytes(),
                _isProgrammingLockRequired);
        }

        #endregion
    }
}
