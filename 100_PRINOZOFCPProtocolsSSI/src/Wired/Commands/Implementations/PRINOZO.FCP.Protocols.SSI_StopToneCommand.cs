/*
 * Stops a tone by exchanging the single byte 0x10 directly with the device, in blocking or
 * awaitable form. The response is ignored and the log follows the exchange. This goes through the
 * exchange connection, whereas starting a tone goes through the slave-command executor.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class StopToneCommand : IStopToneCommand
    {
        private const byte CommandCode = 0x10;

        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public void StopTone()
        {
            _connection.ExchangeData(new[] {CommandCode});
            _logger.Debug("Stop Tone.");
        }

        public async Task StopToneAsync()
        {
            await _connection.ExchangeDataAsync(new[] { CommandCode })
                .ConfigureAwait(continueOnCapturedContext: false);
            _logger.Debug("Stop Tone.");
        }

    }
}
