/*
 * Fetches a two-byte device status over the wireless connection by sending 0xC5. It stores the
 * reply in the shared status buffer and logs it as hex at debug level.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    public class WirelessRefreshStatusCommand : IRefreshStatusCommand
    {
        public static readonly byte RefreshStatusCommandCode = 0xC5;

        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;

        [NeedsDependency]
        private readonly IStatusBuffer _status;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public void RefreshStatus()
        {
            // The synchronous form blocks on the async one.
            RefreshStatusAsync().AwaitSynchronously();
        }

        public async Task RefreshStatusAsync()
        {
            var statusCommand = new[] { RefreshStatusCommandCode };
            // ConfigureAwait(false) means the continuation does not need the caller's
            // synchronization context, so blocking on this task from such a context does not wait
            // on itself.
            var statusBuffer = await _connection.ExchangeDataAsync(statusCommand, recvCount: 2).ConfigureAwait(continueOnCapturedContext: false);

            // The status buffer is updated before logging, so readers see the new state even if
            // logging throws.
            _status.SetBufferState(statusBuffer);
            _logger.Debug(() => "Get Status -> " + statusBuffer.ToHexString());
        }
    }
}
