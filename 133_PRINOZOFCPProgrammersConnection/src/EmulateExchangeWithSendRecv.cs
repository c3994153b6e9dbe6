/*
 * Provides a single exchange call on top of a connection that offers only separate send and
 * receive operations. Each exchange hands one delegate to the given task queue. That delegate
 * sends the buffer and then, unless recvCount is zero, receives the requested number of bytes, so
 * both steps stay together in one queued task.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Programmers.Connection
{
    public class EmulateExchangeWithSendRecv : IDeviceExchangeConnection
    {
        private readonly IDeviceSendReceiveConnection _connection;
        private readonly ITaskQueue _deviceQueue;

        public EmulateExchangeWithSendRecv(IDeviceSendReceiveConnection connection, ITaskQueue deviceQueue)
        {
            _connection =
                connection.ThrowIfNull(nameof(connection));
            _deviceQueue =
                deviceQueue.ThrowIfNull(nameof(deviceQueue));
        }

        public byte[] ExchangeData(byte[] buffer, int recvCount)
        {
            return ExchangeDataAsync(buffer, recvCount).AwaitSynchronously();
        }

        public async Task<byte[]> ExchangeDataAsync(byte[] buffer, int recvCount)
        {
            return await _deviceQueue.RunTaskAsync(() =>
            {
                // Write the transmit data
                _connection.Send(buffer);

                // Read the return data
                if (recvCount != 0)
                    return _connection.Receive(recvCount);
                else
                    return Array.Empty<byte>();
            }).ConfigureAwait(false);
        }
    }
}
