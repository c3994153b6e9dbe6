/*
 * Reads and sets the radio-enabled state over two slave-command connections, using command code
 * 0x19 with one sub-command for querying and another for setting.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Marconi.Wired.Commands
{
    public class MarconiSsiRadioEnabledStatusToggle : IRadioEnabledStatusToggle
    {
        private const byte RadioEnableCommandCode = 0x19;
        private const byte EnableWirelessSubCommandCode = 0x08;
        private const byte GetRadioCapabilitiesBufferLength = 2;
        private const byte GetRadioCapabilitiesBufferCommandCode = 0x07;

        /// <summary>
        /// None of these fields is assigned in this class and there is no constructor taking them,
        /// so something outside must fill them before any member runs, such as the
        /// DependencyResolver.Resolve pass over the protocol's implementation list.
        /// </summary>
        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _executeConnection;
        [NeedsDependency]
        private readonly ICanProcessSlaveCommand _processConnection;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;


        /// <summary>
        /// Every read sends a two-byte query and expects a two-byte reply; only bit 7 of the first
        /// reply byte counts, so a reply starting 0x83 yields true (0x83 &amp; 0x80 = 0x80) and one
        /// starting 0x7F yields false.
        /// </summary>
        public bool IsRadioEnabled => (_processConnection.ProcessSlaveCommand(new byte[]{
            RadioEnableCommandCode,
            GetRadioCapabilitiesBufferCommandCode
        }, GetRadioCapabilitiesBufferLength)[0] & 0x80) == 0x80;

        public Task SetRadioEnabledAsync(bool enable)
        {
            _logger.Debug(() => $"Set Radio Enabled -> {enable}");
            // The third byte encodes the request as 0x01 for enable and 0x00 for disable.
            return _executeConnection.ExecuteSlaveCommandAsync(new byte[]{
                RadioEnableCommandCode,
                EnableWirelessSubCommandCode,
                (byte) (enable ? 0x01 : 0x00)
            }, true);
        }
    }
}
