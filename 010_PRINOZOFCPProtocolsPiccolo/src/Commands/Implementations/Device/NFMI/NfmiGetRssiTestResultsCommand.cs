using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI
{
    /// <req id="3775515"/>
    /// <req id="3775516"/>
    /// <req id="3775575"/>
    /// <seealso cref="INfmiGetRssiTestResultsCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetRssiTestResultsV1 instead.")]
    public class NfmiGetRssiTestResultsCommand : INfmiGetRssiTestResultsCommand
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
        /// <req id="3775515"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775516"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Injected by the framework through NeedsDependency, because there is no constructor.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Injected factory. The command code and capability bit mirror its values.
        /// </summary>
        [NeedsDependency]
        private readonly INfmiGetRssiTestResultsCommandFactory _commandFactory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the RSSI power test results asynchronous.
        /// </summary>
        /// <returns>The RSSI test results.</returns>
        /// <req id="3775575"/>
        public async Task<(int Rssi, int LongTermRssi)> GetRssiTestResultsAsync()
        {
            // This command reads results only. Callers use NfmiStartRssiTestCommand to start the
            // test.
            var command = _commandFactory.CreateCommand();
            // The tuple returned by the processor is passed on unchanged. Its element names,
            // NfmiArea and ThirtyMmOopArea, come only from the method signature.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
