/*
 * Stops the indicator by exchanging the single command byte 0x43 with the device, in blocking and
 * awaitable forms. Neither form reads the response. Each logs only after the exchange returns, so
 * an exception from the connection skips the log line.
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
    public class StopIndicatorCommand : IStopIndicatorCommand
    {
        private const byte CommandCode = 0x43;

        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public void StopIndicator()
        {
            _connection.ExchangeData(new[] {CommandCode});
            _logger.Debug("Stop Indicator.");
        }

        public async Task StopIndicatorAsync()
        {
            await _connection.ExchangeDataAsync(new[] { CommandCode })
                .ConfigureAwait(continueOnCapturedContext: false);
            _logger.Debug("Stop Indicator.");
        }
    }
}
