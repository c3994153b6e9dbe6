using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using Nito.AsyncEx;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI
{
    /// <req id="3775519"/>
    /// <req id="3775520"/>
    /// <req id="3775566"/>
    /// <seealso cref="INfmiNoOperationCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.NoOpV1 instead.")]
    public class NfmiNoOperationCommand : INfmiNoOperationCommand
    {
        #region Private Constants and Enums
        #endregion

        #region Private Events
        #endregion

        #region Private Delegates
        #endregion

        #region Private Member Fields
        #endregion

        #region Private Member Properties
        #endregion

        #region Private Methods
        #endregion

        #region Constructor & Destructors
        #endregion

        #region Public Constants and Enums
        #endregion

        #region Public Events
        #endregion

        #region Public Delegates
        #endregion

        #region Public Member Fields
        #endregion

        #region Public Member Properties

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        /// <req id="3775519"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775520"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Injected by the framework through NeedsDependency, because there is no constructor.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Injected factory. The two properties above read from it.
        /// </summary>
        [NeedsDependency]
        private readonly INfmiNoOperationCommandFactory _commandFactory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs the atv nmfi no operation command asynchronous.
        /// </summary>
        /// <returns>A Task.</returns>
        /// <req id="3775566"/>
        public async Task RunNmfiNoOperationCommandAsync()
        {
            // A command with no arguments. It still goes through the processor, so any failure in
            // sending it is reported.
            var command = _commandFactory.CreateCommand();
            // Awaited with ConfigureAwait(false), and the result is discarded.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
