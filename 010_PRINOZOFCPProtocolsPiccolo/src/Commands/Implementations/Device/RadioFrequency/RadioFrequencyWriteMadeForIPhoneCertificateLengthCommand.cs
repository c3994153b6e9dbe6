using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using Nito.AsyncEx;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency
{
    /// <req id="3775524"/>
    /// <req id="3775525"/>
    /// <req id="3775548"/>
    /// <seealso cref="IRadioFrequencyWriteMadeForIPhoneCertificateLengthCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    public class RadioFrequencyWriteMadeForIPhoneCertificateLengthCommand : IRadioFrequencyWriteMadeForIPhoneCertificateLengthCommand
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
        /// <req id="3775524"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775525"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Injected by the framework through NeedsDependency. It must be present before
        /// WriteMadeForIPhoneCertificateLengthAsync is called.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Injected factory. The command code and capability bit both come from it.
        /// </summary>
        [NeedsDependency]
        private readonly IRadioFrequencyWriteMadeForIphoneCertificateLengthCommandFactory _commandFactory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes the MADE for iPhone certificate length asynchronous.
        /// </summary>
        /// <param name="certificateLength">Length of the certificate.</param>
        /// <returns>
        /// A Task.
        /// </returns>
        /// <req id="3775548"/>
        public async Task WriteMadeForIPhoneCertificateLengthAsync(int certificateLength)
        {
            // certificateLength is an int with no range check here. Any limit on its size is
            // applied by the factory's command.
            var command = _commandFactory.CreateCommand(certificateLength);
            // Awaited with ConfigureAwait(false). Only completion or failure reaches the caller.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
