using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI
{
    /// <req id="3775528"/>
    /// <req id="3775529"/>
    /// <req id="3775588"/>
    /// <req id="3775599"/>
    /// <seealso cref="INfmiStartAudioQualityTestCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.StartAudioQualityTestV1 instead.")]
    public class NfmiStartAudioQualityTestCommand : INfmiStartAudioQualityTestCommand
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
        /// <req id="3775528"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775529"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Injected by the framework through NeedsDependency. No constructor assigns it.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Injected factory. CommandCode and CapabilityBitIndex come from it.
        /// </summary>
        [NeedsDependency]
        private readonly INfmiStartAudioQualityTestCommandFactory _commandFactory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts the audio quality test.
        /// </summary>
        /// <param name="numberOfAudioBlocks">The number of audio blocks.</param>
        /// <returns>
        /// A Task.
        /// </returns>
        /// <req id="3775588"/>
        /// <req id="3775599"/>
        public async Task StartAudioQualityTestAsync(int numberOfAudioBlocks)
        {
            // numberOfAudioBlocks is an int with no range check here, so zero or negative values
            // reach the factory unchanged.
            var command = _commandFactory.CreateCommand(numberOfAudioBlocks);
            // Only starts the test. Callers read the results separately with
            // NfmiGetAudioQualityTestResultsCommand.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
