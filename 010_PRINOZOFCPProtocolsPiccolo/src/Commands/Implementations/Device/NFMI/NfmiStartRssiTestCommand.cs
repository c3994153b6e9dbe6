using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI
{
    /// <req id="3775534"/>
    /// <req id="3775535"/>
    /// <req id="3775585"/>
    /// <seealso cref="INfmiStartRssiTestCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.StartRssiTestV1 instead.")]
    public class NfmiStartRssiTestCommand : INfmiStartRssiTestCommand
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
        /// <req id="3775534"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775535"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Injected by the framework through NeedsDependency. No constructor sets it.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Injected factory. CommandCode and CapabilityBitIndex come from it.
        /// </summary>
        [NeedsDependency]
        private readonly INfmiStartRssiTestCommandFactory _commandFactory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts the RSSI Power Test asynchronous.
        /// </summary>
        /// <returns>A Task.</returns>
        /// <req id="3775585"/>
        public async Task StartRssiTestAsync()
        {
            // Takes no arguments. Callers read the results later with
            // NfmiGetRssiTestResultsCommand.
            var command = _commandFactory.CreateCommand();
            // Awaited with ConfigureAwait(false). Only completion or failure reaches the caller.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
