using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using Nito.AsyncEx;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency
{
    /// <req id="3775521"/>
    /// <req id="3775533"/>
    /// <req id="3775535"/>
    /// <seealso cref="IRadioFrequencyWriteMadeForIPhoneKeyCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    public class RadioFrequencyWriteMadeForIPhoneKeyCommand : IRadioFrequencyWriteMadeForIPhoneKeyCommand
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
        /// <req id="3775521"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Injected by the framework through NeedsDependency, because no constructor exists.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Injected factory. CapabilityBitIndex below reads from it, so its value follows the
        /// factory and not the req id written on it.
        /// </summary>
        [NeedsDependency]
        private readonly IRadioFrequencyWriteMadeForIphoneKeyCommandFactory _commandFactory;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775523"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes the MADE for iPhone key.
        /// </summary>
        /// <param name="isPrivateKey">if set to <c>true</c> [is private key].</param>
        /// <param name="offset">The offset.</param>
        /// <param name="keySegmentData"> The key segment data.</param>
        /// <returns>
        /// A Task.
        /// </returns>
        /// <req id="3775533"/>
        public async Task WriteMadeForIPhoneKey(bool isPrivateKey, int offset, IReadOnlyList<byte> keySegmentData)
        {
            // Writes one segment of a key at the given offset. Callers that write a whole key call
            // this once for each segment. Offset and segment length are not checked here.
            var command = _commandFactory.CreateCommand(isPrivateKey, offset, keySegmentData);
            // Awaited with ConfigureAwait(false). A failed segment write surfaces as an exception,
            // and earlier segments are not undone.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
