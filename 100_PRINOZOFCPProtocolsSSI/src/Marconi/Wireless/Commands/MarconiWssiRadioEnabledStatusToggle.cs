/*
 * Reads and sets the radio enabled state with radio slave sub-commands. Reading sends sub-command
 * 0x07 through the processor and tests the top bit of the first of two reply bytes. Setting sends
 * sub-command 0x08 with 1 or 0 through the executor, with no response expected.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Marconi.Wireless.Commands {
    public class MarconiWssiRadioEnabledStatusToggle : IRadioEnabledStatusToggle, IRadioEnabledStatus {
        private const byte RadioEnableCommandCode = 0x19;
        private const byte EnableWirelessSubCommandCode = 0x08;
        private const byte GetRadioCapabilitiesBufferCommandCode = 0x07;
        private const byte GetRadioCapabilitiesBufferLength = 0x02;
        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _executeConnection;
        [NeedsDependency]
        private readonly ICanProcessSlaveCommand _processConnection;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public bool IsRadioEnabled {
            get {
                // Every read of this property queries the device again, and no value is kept.
                byte[] capabilitiesResult = _processConnection.ProcessSlaveCommand(
                    new byte[] {RadioEnableCommandCode, GetRadioCapabilitiesBufferCommandCode},
                    GetRadioCapabilitiesBufferLength);
                // For example, 0x81 gives true and 0x7F gives false.
                return (capabilitiesResult[0] & 0x80) == 0x80;
            }
        }

        public Task SetRadioEnabledAsync(bool enable) {
            _logger.Debug(() => $"Set Radio Enabled -> {enable}");
            byte[] command = new byte[] {
                RadioEnableCommandCode,
                EnableWirelessSubCommandCode,
                (byte)(enable ? 0x01 : 0x00)
            };
            // Because false is passed, nothing is read back and the write-error check is skipped.
            return _executeConnection.ExecuteSlaveCommandAsync(command, false);
        }
    }
}
