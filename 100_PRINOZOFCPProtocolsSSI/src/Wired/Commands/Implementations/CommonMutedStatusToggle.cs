/*
 * Mutes or unmutes the device output with a two-byte slave command. It mirrors the outcome in the
 * IsStatusSet flag inherited from MutedStatusBufferFlag, which is constructed here with 0x800.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonMutedStatusToggle : MutedStatusBufferFlag, IMutedStatusToggle, ICapabilityDependentCommand
    {
        private readonly byte _enableOutputCommandCode;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public CommonMutedStatusToggle(byte commandCode = 0x08) : base(0x800)
        {
            _enableOutputCommandCode = commandCode;
        }

        public async Task SetMuteStatusAsync(bool isMuting)
        {
            // The second byte is inverted relative to isMuting: muting sends 0x00 and unmuting
            // sends 0x01.
            await _connection.ExecuteSlaveCommandAsync(new[] { _enableOutputCommandCode, (byte)(isMuting ? 0x00 : 0x01) }, true).ConfigureAwait(false);

            _logger.Debug("Mute Aid -> {0}", isMuting);
            // Updated only after the command completes, so a failed send leaves the previous flag
            // value.
            IsStatusSet = isMuting;
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.EnableOutput);
        }
    }
}
