/*
 * Switches the device radio on or off by sending a two-byte slave command, then records the new
 * state in the inherited status flag. The command executor and the logger are injected fields
 * rather than constructor arguments, so SetRadioEnabledAsync can only run after dependency
 * resolution has filled them.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Morse.Wired
{
    public class MorseRadioEnabledStatusToggle : RadioEnabledStatusBufferFlag, IRadioEnabledStatusToggle
    {
        public static readonly byte RadioEnableCommandCode = 0x1C;

        private readonly bool _expectResponse;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _executeConnection;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public MorseRadioEnabledStatusToggle(bool expectResponse = true) : base(0b1000)
        {
            _expectResponse = expectResponse;
        }

        public async Task SetRadioEnabledAsync(bool enable)
        {
            var command = new[] { RadioEnableCommandCode, (byte)(enable ? 0x01 : 0x00) };

            // IsStatusSet is updated only after this await completes, so a failed send leaves the
            // recorded state unchanged.
            await _executeConnection.ExecuteSlaveCommandAsync(command, _expectResponse).ConfigureAwait(continueOnCapturedContext: false);

            _logger.Debug(() => "Set Bluetooth Radio Enabled -> " + enable);

            IsStatusSet = enable;
        }
    }
}
