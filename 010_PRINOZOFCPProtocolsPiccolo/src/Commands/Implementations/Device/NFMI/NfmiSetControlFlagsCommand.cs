using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI
{
    /// <req id="3775513"/>
    /// <req id="3775514"/>
    /// <req id="3775573"/>
    /// <seealso cref="INfmiSetControlFlagsCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.SetControlFlagsV1 instead.")]
    public class NfmiSetControlFlagsCommand : INfmiSetControlFlagsCommand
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
        /// <req id="3775513"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775514"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Injected by the framework through NeedsDependency. It must be set before
        /// SetControlFlagsAsync is called.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Injected factory. CommandCode and CapabilityBitIndex reflect its values.
        /// </summary>
        [NeedsDependency]
        private readonly INfmiSetControlFlagsCommandFactory _commandFactory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the specified NFMI control flag settings.
        /// </summary>
        /// <param name="setCommandFlagsToOne">if set to <c>true</c> [set command flags to one].</param>
        /// <param name="controlFlags">The control flags.</param>
        /// <returns>A Task.</returns>
        /// <req id="3775573"/>
        public Task SetControlFlagsAsync(bool setCommandFlagsToOne, NfmiControlFlags controlFlags)
        {
            // Both arguments pass through unchanged. How the flags are applied is decided by the
            // factory's command.
            var command = _commandFactory.CreateCommand(setCommandFlagsToOne, controlFlags);
            // Returned without await. An exception from CreateCommand is thrown synchronously, not
            // placed in the task.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        #endregion
    }
}
