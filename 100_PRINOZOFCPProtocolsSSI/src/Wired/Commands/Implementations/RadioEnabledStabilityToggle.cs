/*
 * Enables or disables the radio, then polls the device status until the radio-enabled bit matches
 * the request. V1 inherits the bit-8 status flag and sends radio command 0x19 with sub-command
 * 0x08 and a 1 or 0 flag. It then refreshes the status through the injected refresh command until
 * IsStatusSet equals the requested value. V2 changes only the capability it requires.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <exclude />
    public class RadioEnabledStatusToggleV1 : RadioEnabledStatusBufferFlag, IRadioEnabledStatusToggle, ICapabilityDependentCommand
    {
        public static readonly byte ExecuteRadioCommandCode = 0x19;
        public static readonly byte EnableWirelessSubCommandCode = 0x08;

        private readonly IRetryService _retry;

        [NeedsDependency]
        private readonly IRefreshStatusCommand _refreshStatusCommand = null;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _executeConnection = null;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger = null;

        /// <summary>
        /// Passes 8 to the base explicitly, the same default mask that RadioEnabledStatusBufferFlag
        /// uses. A null retry service falls back to RetryService.Common.
        /// </summary>
        public RadioEnabledStatusToggleV1(IRetryService retry = null)
            : base(8UL)
        {
            this._retry = retry ?? RetryService.Common;
        }

        public async System.Threading.Tasks.Task SetRadioEnabledAsync(bool enable)
        {
            await this._executeConnection.ExecuteSlaveCommandAsync(new byte[] { ExecuteRadioCommandCode, EnableWirelessSubCommandCode, (byte)(enable ? 0x01 : 0x00) }, true).ConfigureAwait(false);
            _logger.Debug(() => "Set Radio Enabled -> " + enable.ToString());

            // Each attempt refreshes the status before comparing, so the check sees the state the
            // device reports after the command. How long this keeps trying when the device never
            // matches depends on IRetryService and these arguments, one of which is uint.MaxValue.
            await this._retry.AttemptAsync(
                async () =>
                {
                    await this._refreshStatusCommand.RefreshStatusAsync().ConfigureAwait(false);
                    return this.IsStatusSet == enable;
                },
                uint.MaxValue,
                TimeSpan.FromSeconds(2),
                default(TimeSpan),
                false).ConfigureAwait(false);
        }

        public virtual bool IsCommandAvailableForCapabilities([NotNull] HashSet<Capability> capabilities)
        {
            // V1 requires RadioCommands and dereferences the set without a null check.
            return capabilities.Contains(Capability.RadioCommands);
        }
    }

    /// <exclude />
    public class RadioEnabledStatusToggleV2 : RadioEnabledStatusToggleV1
    {
        /// <summary>
        /// V2 requires RFEnable instead and returns false for a null set; it inherits all sending
        /// and polling from V1.
        /// </summary>
        public override bool IsCommandAvailableForCapabilities([NotNull] HashSet<Capability> capabilities)
        {
            return ((capabilities != null) && capabilities.Contains(Capability.RFEnable));
        }
    }
}
