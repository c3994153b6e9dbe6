/*
 * Range-checks a switch matrix output pin, has the injected factory build a command for that pin
 * and value, and has the injected processor execute it. The class keeps no state of its own, and
 * its command code and capability bit index are read through from the same factory on each access.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI
{
    /// <req id="3775618"/>
    /// <req id="3775619"/>
    /// <seealso cref="INfmiSetSwitchMatrixOutputValueCommand" />
    /// <seealso cref="IHasCommandCode" />
    /// <seealso cref="IHasCapabilityBit" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.SetSwmOutputValueV1 instead.")]
    public class NfmiSetSwitchMatrixOutputValueCommand : INfmiSetSwitchMatrixOutputValueCommand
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
        /// <req id="3775618"/>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        /// <req id="3775619"/>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Assigned nowhere in this class, so it must be set from outside before the method is
        /// called, or the call fails with a null reference.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Builds the command and also backs CommandCode and CapabilityBitIndex, so those
        /// properties fail too if it was never set.
        /// </summary>
        [NeedsDependency]
        private readonly INfmiSetSwitchMatrixOutputValueCommandFactory _commandFactory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the switch matrix output value.
        /// </summary>
        /// <returns>A task.</returns>
        /// <req id="3776307"/>
        public async Task SetSwitchMatrixOutputValueAsync(int pinNumber, bool pinValue)
        {
            // If this check against the bounds 0 and 13 throws, no command is built and nothing
            // reaches the processor.
            pinNumber.ThrowIfOutOfBounds(nameof(pinNumber), 0, 13);
            var command = _commandFactory.CreateCommand(pinNumber, pinValue);
            // ConfigureAwait(false) lets the rest run on any thread, and any exception from the
            // processor reaches the caller through the returned task.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
