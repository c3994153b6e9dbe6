using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using Nito.AsyncEx;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency
{
    /// <req id="3775522"/>
    /// <req id="3775523"/>
    /// <req id="3775546"/>
    /// <seealso cref="IRadioFrequencyVerifyMadeForIPhoneKeyCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    public class RadioFrequencyVerifyMadeForIPhoneKeyCommand : IRadioFrequencyVerifyMadeForIPhoneKeyCommand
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
        /// <req id="3775522"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775523"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Injected by the framework through NeedsDependency. This class has no Obsolete attribute,
        /// unlike most of its neighbours.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Injected factory. The interface name is spelled Iphone here, while the class uses
        /// IPhone; both are used as they stand.
        /// </summary>
        [NeedsDependency]
        private readonly IRadioFrequencyVerifyMadeForIphoneKeyCommandFactory _commandFactory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Verigies if the MADE for iPhone key.
        /// </summary>
        /// <param name="verifyPrivateKey">if set to <c>true</c> [verify private key].</param>
        /// <returns>A Boolean. True if the key is valid.</returns>
        /// <req id="3775546"/>
        public async Task<bool> VerifyMadeForIPhoneKeyAsync(bool verifyPrivateKey)
        {
            // verifyPrivateKey picks which key the device checks. It is passed to the factory
            // unchanged.
            var command = _commandFactory.CreateCommand(verifyPrivateKey);
            // Returns the boolean produced by the processor. An exception, rather than false,
            // reaches the caller when the command itself fails.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
