using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI
{
    /// <req id="3775530"/>
    /// <req id="3775531"/>
    /// <req id="3775585"/>
    /// <seealso cref="INfmiStartAudioStreamTestCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.StartAudioStreamTestV1 instead.")]
    public class NfmiStartAudioStreamTestCommand : INfmiStartAudioStreamTestCommand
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
        /// <req id="3775530"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775531"/>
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
        private readonly INfmiStartAudioStreamTestCommandFactory _commandFactory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts the audio stream test.
        /// </summary>
        /// <param name="coilVoltage">The coil voltage.</param>
        /// <param name="carrierFrequencyMultiplier">The carrier frequency multiplier.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="isCreator">if set to <c>true</c> [is creator].</param>
        /// <param name="isBidirectionalStream">if set to <c>true</c> [is bidirectional stream].</param>
        /// <returns>
        /// A Task.
        /// </returns>
        /// <req id="3775585"/>
        public async Task StartAudioStreamTestAsync(int coilVoltage, int carrierFrequencyMultiplier, int id, bool isCreator, bool isBidirectionalStream)
        {
            // All five values pass through in this exact order, with no range checks here.
            // Swapping two of the int arguments would still compile, so a wrong order would only
            // show in the command that is sent.
            var command = _commandFactory.CreateCommand(coilVoltage, carrierFrequencyMultiplier, id, isCreator, isBidirectionalStream);
            // Starts the stream only. NfmiStopAudioStreamTestCommand is the counterpart that stops
            // it.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
