using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency
{
    /// <req id="3776262"/>
    /// <req id="3776264"/>
    /// <seealso cref="IRadioFrequencyReadMacAddressCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.ReadMacAddressV1 instead.")]
    public class RadioFrequencyReadMacAddressCommand : IRadioFrequencyReadMacAddressCommand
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
        /// Set by the component framework through the NeedsDependency attribute rather than by a
        /// constructor, so it is only usable after injection has run. Every call on this wrapper
        /// goes through this processor.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Also injected by the framework. CommandCode and CapabilityBitIndex are read from this
        /// factory on each access, so they follow whatever factory was injected.
        /// </summary>
        [NeedsDependency]
        private readonly IRadioFrequencyReadMacAddressCommandFactory _commandFactory;

        /// <summary>
        ///     Gets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        /// <req id="3776262"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        ///     Gets the capability bit index.
        /// </summary>
        /// <value>
        ///     The capability bit index.
        /// </value>
        /// <req id="3776264"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <summary>
        ///     Reads the radio frequency MAC address asynchronous.
        /// </summary>
        /// <param name="readRecoveryAddress">if set to <c>true</c> [read recovery address].</param>
        /// <returns>A DeviceAddress object.</returns>
        /// <req id="3776550"/>
        public async Task<DeviceAddress> ReadMacAddressAsync(bool readRecoveryAddress)
        {
            // The flag goes to the factory unchanged. Choosing between the recovery address and
            // the normal address is left to the command it builds.
            var command = _commandFactory.CreateCommand(readRecoveryAddress);
            // Awaited with ConfigureAwait(false), so the caller's synchronization context is not
            // captured. A failure from the factory or the processor ends up in the returned task.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
