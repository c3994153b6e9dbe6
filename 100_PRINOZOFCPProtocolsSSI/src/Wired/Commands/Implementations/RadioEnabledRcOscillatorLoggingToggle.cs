/*
 * Switches RC oscillator logging on or off with radio command 0x19, sub-command 0x05 and a flag
 * byte of 1 or 0, then logs the requested setting. The command reports itself available only for a
 * non-null capability set that contains RFEnableOscillatorLogging.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <exclude />
    public class RadioEnabledRcOscillatorLoggingToggle : IRadioEnabledRcOscillatorLoggingToggle, ICapabilityDependentCommand
    {
        public static readonly byte ExecuteRadioCommandCode = 0x19;
        public static readonly byte EnableRCOscillatorLoggingCommandCode = 0x05;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _executeConnection = null;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger = null;

        public async System.Threading.Tasks.Task SetRCOscillatorLogAsync(bool enable)
        {
            await this._executeConnection.ExecuteSlaveCommandAsync(new byte[] { ExecuteRadioCommandCode, EnableRCOscillatorLoggingCommandCode, (byte)(enable ? 0x01 : 0x00) }, true).ConfigureAwait(false);
            // Logging runs only after the command has completed, so a failing command throws
            // before anything is logged.
            _logger.Debug(() => "Set RC Oscillator Logging Enabled -> " + enable.ToString());
        }

        public virtual bool IsCommandAvailableForCapabilities([NotNull] HashSet<Capability> capabilities)
        {
            // A null capability set yields false instead of throwing.
            return ((capabilities != null) && capabilities.Contains(Capability.RFEnableOscillatorLogging));
        }
    }
}
