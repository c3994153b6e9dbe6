using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI
{
    /// <req id="3775513"/>
    /// <req id="3775514"/>
    /// <seealso cref="IReadNfmiCapabilitiesCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetCapabilitiesV1 instead.")]
    public class ReadNfmiCapabilitiesCommand : IReadNfmiCapabilitiesCommand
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
        /// <req id="3775513"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775514"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Injected by the framework through NeedsDependency. It must be set before
        /// GetCapabilitiesAsync is called.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Injected factory. CommandCode and CapabilityBitIndex come from it.
        /// </summary>
        [NeedsDependency]
        private readonly IReadNfmiCapabilitiesCommandFactory _commandFactory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads the NFMI capabilities asynchronous.
        /// </summary>
        /// <returns>A Task.</returns>
        /// <req id="3775564"/>
        public async Task<ISet<int>> GetCapabilitiesAsync()
        {
            // Takes no arguments, so every call builds the same read request.
            var command = _commandFactory.CreateCommand();
            // Returns the set of integers produced by the processor. Duplicate values cannot
            // appear, because the result is an ISet.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
