using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Factories;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency
{
    /// <req id="3775559"/>
    /// <req id="3775560"/>
    /// <req id="3775575"/>
    /// <seealso cref="IRadioFrequencySetControlFlagsCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.SetControlFlagsV2a instead.")]
    public class RadioFrequencySetControlFlagsCommand : IRadioFrequencySetControlFlagsCommand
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
        /// <req id="3775559"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775560"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Injected by the framework through NeedsDependency, because the class has no constructor.
        /// It must be set before SetControlsAsync is called.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Injected factory. The command code and capability bit both come from it, so changing the
        /// factory also changes what this wrapper reports.
        /// </summary>
        [NeedsDependency]
        private readonly IRadioFrequencySetControlFlagsCommandFactory _commandFactory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Set Radio Frequency flag control settings.
        /// </summary>
        /// <param name="setCommandFlagsToOne">if set to <c>true</c> [set command flags].</param>
        /// <param name="controlFlags">The control flags.</param>
        /// <returns>A Task.</returns>
        /// <req id="3775575"/>
        public Task SetControlsAsync(bool setCommandFlagsToOne, RadioControlFlags controlFlags)
        {
            // Both arguments pass through unchanged. How setCommandFlagsToOne combines with
            // controlFlags is decided by the factory's command, not here.
            var command = _commandFactory.CreateCommand(setCommandFlagsToOne, controlFlags);
            // Returned without await. An exception from CreateCommand is therefore thrown
            // synchronously to the caller, not stored in the task.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        #endregion
    }
}
