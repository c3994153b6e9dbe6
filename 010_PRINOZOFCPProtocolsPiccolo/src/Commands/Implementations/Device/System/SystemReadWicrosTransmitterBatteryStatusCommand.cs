/*
 * Reads the battery status of a transmitter, returning millivolts and an IsTxFlex flag as a named
 * tuple. The factory builds a parameterless command, and the processor's result is awaited and
 * returned unchanged.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    /// <inheritdoc cref="ISystemReadWicrosTransmitterBatteryStatusCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetWiCrosTxBatteryStatusV1 instead.")]
    public class SystemReadWicrosTransmitterBatteryStatusCommand : ISystemReadWicrosTransmitterBatteryStatusCommand
    {
        #region Private Fields

        /// <summary>
        /// Both fields rely on the [NeedsDependency] marker because this class never assigns them;
        /// using a member before they are set dereferences null.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly ISystemReadWicrosTransmitterBatteryStatusCommandFactory _commandFactory;

        #endregion Private Fields

        #region Public Properties

        /// <inheritdoc />
        public byte CommandCode
            => _commandFactory.CommandCode;

        /// <inheritdoc />
        public int CapabilityBitIndex
            => _commandFactory.CapabilityBitIndex;

        #endregion Public Properties

        #region Public Methods

        /// <inheritdoc cref="ISystemReadWicrosTransmitterBatteryStatusCommand.ReadWicrosTransmitterBatteryStatusAsync" />
        public async Task<(int BatteryVoltageInMillivolts, bool IsTxFlex)> ReadWicrosTransmitterBatteryStatusAsync()
        {
            // The command carries no arguments; the processor supplies both the millivolt value
            // and the IsTxFlex flag.
            var command = _commandFactory.CreateCommand();
            // The tuple element names are attached by the method signature; the awaited value
            // itself is passed through unchanged.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion Public Methods
    }
}
