/*
 * Stops a running tone sequence by exchanging a single command byte over the device exchange
 * connection. The command code has no default and must be supplied to the constructor.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonStopToneSequenceCommand : IStopToneSequenceCommand
    {
        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        private readonly byte _commandCode;

        public CommonStopToneSequenceCommand(byte commandCode)
        {
            _commandCode = commandCode;
        }

        public void StopTone()
        {
            // The synchronous and asynchronous forms send the same one-byte request with 0 as the
            // second argument and log the same line.
            _connection.ExchangeData(new[] { _commandCode }, 0);
            _logger.Debug("Stop Tone Sequence");
        }

        public async Task StopToneAsync()
        {
            await _connection.ExchangeDataAsync(new[] { _commandCode }, 0).ConfigureAwait(false);
            _logger.Debug("Stop Tone Sequence");
        }
    }
}
