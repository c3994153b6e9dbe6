/*
 * Reloads a device memory (preset) by sending a three-byte slave command made of the configurable
 * command code, the memory index and a VolumeResetOption byte. Refreshes with an explicit index
 * raise PresetChanged after the command completes. Refreshes of the current memory send index 255
 * and raise no event. Overloads without a VolumeResetOption pick ForceMaintainLevel when the
 * optional mobile-fitting status provider reports an active session, and ForceResetLevel
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using JetBrains.Annotations;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <exclude />
    public class RefreshMemoryCommand : IRefreshMemoryCommand, ILegacyRefreshMemoryCommand, IPresetChangedNotifier, ICapabilityDependentCommand
    {
        private readonly byte _refreshMemoryCommandCode;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection = null;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger = null;

        [NeedsDependency(Required = false)]
        private readonly IMobileFittingSessionActiveStatus _mobileFittingSessionActiveStatusProvider = null;

        /// <summary>
        /// The command code defaults to 0x0A and becomes the first byte of every refresh command.
        /// </summary>
        public RefreshMemoryCommand(byte commandCode = 0x0A)
        {
            this._refreshMemoryCommandCode = commandCode;
        }

        public event EventHandler PresetChanged;

        public async Task RefreshMemoryAsync(int index)
        {
            // The event fires only after the command has been sent, so no event is raised if the
            // command throws.
            await this.RefreshMemoryInternalAsync(index, this.VolumeResetOptionToUseForLegacyMethods()).ConfigureAwait(false);
            this.OnPresetChanged();
        }

        public async Task RefreshCurrentMemoryAsync()
        {
            await this.RefreshCurrentMemoryAsync(this.VolumeResetOptionToUseForLegacyMethods()).ConfigureAwait(false);
        }

        private VolumeResetOption VolumeResetOptionToUseForLegacyMethods()
        {
            // The status provider is optional, and when it is absent or reports no active session
            // the volume level is reset.
            if (this._mobileFittingSessionActiveStatusProvider?.IsMobileFittingSessionActive ?? false)
            {
                return VolumeResetOption.ForceMaintainLevel;
            }

            return VolumeResetOption.ForceResetLevel;
        }

        public async Task RefreshMemoryAsync(int index, VolumeResetOption volumeResetOption)
        {
            await this.RefreshMemoryInternalAsync(index, volumeResetOption).ConfigureAwait(false);
            this.OnPresetChanged();
        }

        public async Task RefreshCurrentMemoryAsync(VolumeResetOption volumeResetOption)
        {
            // Index 255 is what current-memory refreshes send in place of a memory number. It
            // passes the range check, and no PresetChanged event follows.
            await this.RefreshMemoryInternalAsync(byte.MaxValue, volumeResetOption).ConfigureAwait(false);
        }

        private async Task RefreshMemoryInternalAsync(int index, VolumeResetOption volumeResetOption)
        {
            // Only 0 to 255 are accepted, so the cast to byte below cannot wrap; for example, 256
            // throws instead of becoming 0.
            if (index < byte.MinValue || index > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(FormattableString.Invariant($"Index must be between {byte.MinValue} and {byte.MaxValue}"));
            }

            // The VolumeResetOption is cast to byte, so its underlying value forms the third byte.
            await this._connection.ExecuteSlaveCommandAsync(new byte[] { this._refreshMemoryCommandCode, (byte)index, (byte)volumeResetOption }, true).ConfigureAwait(false);
            this._logger.Debug("Reload Preset (Memory) -> {0}", index);
        }

        public bool IsCommandAvailableForCapabilities([NotNull] HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.RefreshMemory);
        }

        protected virtual void OnPresetChanged()
        {
            // Handlers run synchronously on whichever thread resumes after the awaited command,
            // because that await uses ConfigureAwait(false).
            this.PresetChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
