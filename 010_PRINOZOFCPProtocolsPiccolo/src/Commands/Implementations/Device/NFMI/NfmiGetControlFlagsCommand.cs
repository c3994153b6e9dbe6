using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI
{
    /// <req id="3775549"/>
    /// <req id="3775550"/>
    /// <req id="3775568"/>
    /// <seealso cref="INfmiGetControlFlagsCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetControlFlagsV1 instead.")]
    public class NfmiGetControlFlagsCommand : INfmiGetControlFlagsCommand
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
        /// <req id="3775549"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775550"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Injected by the framework through NeedsDependency, because the class has no constructor.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Injected factory. CommandCode and CapabilityBitIndex come from it.
        /// </summary>
        [NeedsDependency]
        private readonly INfmiGetControlFlagsCommandFactory _commandFactory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the control flags asynchronous.
        /// </summary>
        /// <returns>
        /// A NfmiControlFlags object.
        /// </returns>
        /// <req id="3775568"/>
        public Task<NfmiControlFlags> GetControlFlagsAsync()
        {
            // This method is not async, so an exception from CreateCommand is thrown directly to
            // the caller.
            var command = _commandFactory.CreateCommand();
            // The processor's task is returned without await, so no state machine is created and
            // its result or fault passes through unchanged.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        #endregion
    }
}
