using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency
{
    /// <req id="3775553"/>
    /// <req id="3775554"/>
    /// <req id="3775573"/>
    /// <seealso cref="IRadioFrequencyReadStatusCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.GetStatusV1a instead.")]
    public class RadioFrequencyReadStatusCommand : IRadioFrequencyReadStatusCommand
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
        /// <req id="3775553"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775554"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Injected by the framework through NeedsDependency. No constructor sets it, so a call
        /// made before injection finds it unset.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Injected factory. CommandCode and CapabilityBitIndex above read from it on every access.
        /// </summary>
        [NeedsDependency]
        private readonly IRadioFrequencyReadStatusCommandFactory _commandFactory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads the radio frequency status asynchronous.
        /// </summary>
        /// <returns>The a RadioStatuses object.</returns>
        /// <req id="3775573"/>
        public Task<RadioStatuses> ReadRadioFrequencyStatusAsync()
        {
            // This method is not async, so an exception thrown here reaches the caller directly
            // instead of through the returned task.
            var command = _commandFactory.CreateCommand();
            // The processor's task is returned as is, without await, so no state machine is
            // created and the caller sees that task's result or failure unchanged.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        #endregion
    }
}
