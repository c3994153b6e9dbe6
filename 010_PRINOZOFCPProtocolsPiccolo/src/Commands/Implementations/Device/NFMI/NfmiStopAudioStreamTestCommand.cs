using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI
{
    /// <req id="3775543"/>
    /// <req id="3775544"/>
    /// <req id="3775586"/>
    /// <seealso cref="INfmiStopAudioStreamTestCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.StopAudioStreamTestV1 instead.")]
    public class NfmiStopAudioStreamTestCommand : INfmiStopAudioStreamTestCommand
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
        /// <req id="3775543"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775544"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Injected by the framework through NeedsDependency, because there is no constructor.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Injected factory. The properties above read from it.
        /// </summary>
        [NeedsDependency]
        private readonly INfmiStopAudioStreamTestCommandFactory _commandFactory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Stops the audio stream test.
        /// </summary>
        /// <returns>
        /// A Task.
        /// </returns>
        /// <req id="3775586"/>
        public async Task StopAudioStreamTestAsync()
        {
            // Takes no arguments. It stops the test started by NfmiStartAudioStreamTestCommand.
            var command = _commandFactory.CreateCommand();
            // Awaited with ConfigureAwait(false), and the result is discarded.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
