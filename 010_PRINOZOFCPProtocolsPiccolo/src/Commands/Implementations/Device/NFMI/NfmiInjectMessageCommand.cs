using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using Nito.AsyncEx;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI
{
    /// <req id="3775526"/>
    /// <req id="3775527"/>
    /// <req id="3775584"/>
    /// <seealso cref="INfmiInjectMessageCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.InjectMessageV1 instead.")]
    public class NfmiInjectMessageCommand : INfmiInjectMessageCommand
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
        /// <req id="3775526"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775527"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Injected by the framework through NeedsDependency. No constructor sets it.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Injected factory. CommandCode and CapabilityBitIndex come from it.
        /// </summary>
        [NeedsDependency]
        private readonly INfmiInjectMessageCommandFactory _commandFactory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Injects the message asynchronous.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="toRadio">if set to <c>true</c> [to radio].</param>
        /// <returns>A Task.</returns>
        /// <req id="3775584"/>
        public async Task InjectMessageAsync(bool toRadio, byte[] message)
        {
            // The parameter order is toRadio first, then message, which differs from the order in
            // the doc comment. The array is passed as is, and it is not checked here for null or
            // empty.
            var command = _commandFactory.CreateCommand(toRadio, message);
            // Awaited with ConfigureAwait(false). Only completion or failure reaches the caller.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
