using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency
{
    /// <req id="3776265"/>
    /// <req id="3776266"/>
    /// <seealso cref="IRadioFrequencyWriteMacAddressCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.WriteMacAddressV1 instead.")]
    public class RadioFrequencyWriteMacAddressCommand : IRadioFrequencyWriteMacAddressCommand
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
        /// Injected by the framework through NeedsDependency, because the class has no constructor.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Injected factory. CommandCode and CapabilityBitIndex mirror its values.
        /// </summary>
        [NeedsDependency]
        private readonly IRadioFrequencyWriteMacAddressCommandFactory _commandFactory;

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        /// <req id="3776265"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3776266"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes the radio frequency MAC address asynchronous.
        /// </summary>
        /// <param name="macAddress">The MAC address.</param>
        /// <param name="isRecoveryAddress">if set to <c>true</c> [is recovery address].</param>
        /// <returns>The a Task.</returns>
        /// <req id="3775619"/>
        public async Task WriteRadioFrequencyMacAddressAsync(DeviceAddress macAddress, bool isRecoveryAddress)
        {
            // The address and the recovery flag go to the factory unchanged. No check is made here
            // on either value; any validation is done by the factory's command.
            var command = _commandFactory.CreateCommand(macAddress, isRecoveryAddress);
            // Awaited with ConfigureAwait(false). The processor's result is not returned, so the
            // caller learns only completion or an exception.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
