using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI
{
    /// <req id="3775551"/>
    /// <req id="3775552"/>
    /// <req id="3775569"/>
    /// <seealso cref="IReadNfmiStatusCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetStatusV1 instead.")]
    public class ReadNfmiStatusCommand : IReadNfmiStatusCommand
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
        /// <req id="3775551"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775552"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Injected by the framework through NeedsDependency, because there is no constructor.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Injected factory. The two properties above read from it.
        /// </summary>
        [NeedsDependency]
        private readonly IReadNfmiStatusCommandFactory _commandFactory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads the NFMI status asynchronous.
        /// </summary>
        /// <returns>A Task.</returns>
        /// <req id="3775569"/>
        public Task<NfmiStatus> ReadNfmiStatusAsync()
        {
            // This method is not async, so an exception from CreateCommand is thrown to the caller
            // directly.
            var command = _commandFactory.CreateCommand();
            // The processor's task is returned without await, so its status or fault passes
            // through unchanged.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        #endregion
    }
}
