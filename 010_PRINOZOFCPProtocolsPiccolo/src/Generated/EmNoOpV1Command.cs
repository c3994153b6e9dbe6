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
    /// <para>Command group 11, command index 0 (service 2, function (command) 24, sub function (subcommand) 0)</para>
    /// </summary>
    /// <remarks>Command 2 / 24 / 0</remarks>
    internal partial class EmNoOpV1Command : IEmNoOpV1Command, IIsSupportedCommand
    {
        #region Fields

        /// <summary>
        /// Bit position of this command in the capability set; the constructor tests the literal 0,
        /// so keep both in step.
        /// </summary>
        public const int CapabilityBitIndex = 0;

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
        /// Initializes a new instance of the <see cref="EmNoOpV1Command" />.
        /// </summary>
        /// <param name="commandProcessor">Piccolo command processor</param>
        /// <param name="capabilities">AID capabilities</param>
        /// <param name="logger">Logger</param>
        public EmNoOpV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Support is fixed at construction from the capabilities given here.
            IsSupported = capabilities.Contains(0);
        }

        #endregion

        #region Methods

        /// <summary>
        /// <para>Returns a null response (two bytes of 0x00) to the host and has no other side effects.</para>
        /// <para>Contextual Summary</para>
        /// <para>Command 2 / 24 / 0</para>
        /// <para>Service: 2</para>
        /// <para>Command: 24</para>
        /// <para>Subcommand: 0</para>
        /// </summary>
        public Task NoOpAsync()
        {
            // Throws synchronously when unsupported; otherwise the task only signals that the
            // exchange finished.
            var cmd = CreateCommand();

            _logger?.Debug("Executing EmNoOpV1()");

            return _commandProcessor.ExecuteCommandAsync(cmd);
        }

        /// <summary>
        /// <para>Creates a new instance of <see cref="IPiccoloCommand{T}" /> to no op from the Emergency Management
        /// service.</para>
        /// </summary>
        /// <returns>Command ready for enqueing</returns>
        /// <exception cref="PiccoloProtocolCommandException">
        /// Thrown when command is not supported
        /// </exception>
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");

            _logger?.Debug("Creating EmNoOpV1()");

            // Uses the null-response command type, so no decoder is supplied and no result value
            // is produced.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                (PiccoloServiceType)ServiceId,
                ToBytes(),
                _isProgrammingLockRequired);
        }

        #endregion
    }
}
