/*
 * Sends one parameterless command for high speed mode: the injected factory builds it and the
 * injected processor executes it. The class keeps no state, and its capability bit index and
 * command code are read from the factory on each access.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency
{
    /// <req id="3775670"/>
    /// <seealso cref="IRadioFrequencySetHighSpeedModeCommand" />
    /// <seealso cref="IHasCapabilityBit" />
    /// <seealso cref="IHasCommandCode" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.SetHighSpeedModeV1 instead.")]
    public class RadioFrequencySetHighSpeedModeCommand : IRadioFrequencySetHighSpeedModeCommand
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
        /// Assigned nowhere in this class, so it must be set from outside before
        /// SetHighSpeedModeAsync runs, or the call fails with a null reference.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Also backs both properties, so they fail the same way if it was never set.
        /// </summary>
        [NeedsDependency]
        private readonly IRadioFrequencySetHighSpeedModeCommandFactory _commandFactory;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775670"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        /// <req id="3776263"/>
        public byte CommandCode => _commandFactory.CommandCode;

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the high speed mode asynchronous.
        /// </summary>
        /// <returns>A task.</returns>
        /// <req id="3776378"/>
        public async Task SetHighSpeedModeAsync()
        {
            // A new command is built on every call, and nothing is cached between calls.
            var command = _commandFactory.CreateCommand();
            // The processor's result is discarded, and the returned task completes when execution
            // does and carries any exception it throws.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
