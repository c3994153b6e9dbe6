using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI
{
    /// <req id="3775511"/>
    /// <req id="3775512"/>
    /// <req id="3775571"/>
    /// <seealso cref="INfmiGetRadioInfoCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetRadioInfoV1 instead.")]
    public class NfmiGetRadioInfoCommand : INfmiGetRadioInfoCommand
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
        /// Injected by the framework through NeedsDependency. It must be set before
        /// GetRadioInfoAsync is called.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Injected factory. The properties below read their values from it.
        /// </summary>
        [NeedsDependency]
        private readonly INfmiGetRadioInfoCommandFactory _commandFactory;

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        /// <req id="3775511"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775512"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the radio information asynchronous.
        /// </summary>
        /// <returns>A NfmiRadioInformation object.</returns>
        /// <req id="3775571"/>
        public async Task<NfmiRadioInformation> GetRadioInfoAsync()
        {
            // Takes no arguments, so every call builds the same read request.
            var command = _commandFactory.CreateCommand();

            // Awaited with ConfigureAwait(false). The information object comes straight from the
            // processor.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
