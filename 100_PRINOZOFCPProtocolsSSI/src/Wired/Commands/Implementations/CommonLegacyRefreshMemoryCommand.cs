/*
 * Tells the device to reload a stored preset by sending the refresh-memory command code followed
 * by one index byte, with the code defaulting to 0x0A unless the constructor overrides it. Loading
 * an explicit index raises PresetChanged after the command completes. Refreshing the current
 * memory sends index 0xFF and raises nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonLegacyRefreshMemoryCommand : ILegacyRefreshMemoryCommand, IPresetChangedNotifier, ICapabilityDependentCommand
    {
        private readonly byte _refreshMemoryCommandCode;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public CommonLegacyRefreshMemoryCommand(byte commandCode = 0x0A)
        {
            _refreshMemoryCommandCode = commandCode;
        }

        public async Task RefreshMemoryAsync(int index)
        {
            // Only 0 to 255 are accepted because the index travels as a single byte, so -1 or 256
            // throw before anything is sent.
            if (index < 0 || index > 255)
            {
                throw new ArgumentOutOfRangeException(FormattableString.Invariant($"Index must be between {(byte)0x00} and {(byte)0xFF}"));
            }

            await RefreshMemoryInternalAsync((byte)index).ConfigureAwait(false);
            // Raised only after the awaited command succeeds, so a failed send fires no event.
            OnPresetChanged();
        }

        public async Task RefreshCurrentMemoryAsync()
        {
            // Sends the same two bytes that RefreshMemoryAsync(255) would, but without raising
            // PresetChanged.
            await RefreshMemoryInternalAsync(0xFF).ConfigureAwait(false);
        }

        private async Task RefreshMemoryInternalAsync(byte index)
        {
            await _connection.ExecuteSlaveCommandAsync(new byte[] { _refreshMemoryCommandCode, index }, true).ConfigureAwait(false);
            _logger.Debug("Reload Preset (Memory) -> {0}", (double)index);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.RefreshMemory);
        }

        public event EventHandler PresetChanged;

        protected virtual void OnPresetChanged()
        {
            PresetChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
