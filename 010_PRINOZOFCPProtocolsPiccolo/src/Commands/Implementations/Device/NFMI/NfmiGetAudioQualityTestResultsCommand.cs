using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI
{
    /// <req id="3775557"/>
    /// <req id="3775558"/>
    /// <req id="3775577"/>
    /// <seealso cref="INfmiGetAudioQualityTestResultsCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetAudioQualityTestResultsV1 instead.")]
    public class NfmiGetAudioQualityTestResultsCommand : INfmiGetAudioQualityTestResultsCommand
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
        /// <req id="3775557"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775558"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Injected by the framework through NeedsDependency. No constructor assigns it.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Injected factory. The two properties above read from it on every access.
        /// </summary>
        [NeedsDependency]
        private readonly INfmiGetAudioQualityTestResultsCommandFactory _commandFactory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the audio quality test results asynchronous.
        /// </summary>
        /// <returns>The audio quality test results.</returns>
        /// <req id="3775577"/>
        public async Task<AudioQualityTestResults> GetAudioQualityTestResultsAsync()
        {
            // This command only reads results. It takes no parameters and has no bearing on
            // whether a test has been started.
            var command = _commandFactory.CreateCommand();
            // Returns the processor's result with ConfigureAwait(false), so the caller's context
            // is not captured.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
