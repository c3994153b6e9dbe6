/*
 * A proxy wired connection that forwards every member straight to the Connection provided by
 * ProxyDeviceConnectionBase, with no queue in between. The constructor hands the wrapped
 * connection and the logger to that base class. Send and Receive are blocking forms that wait on
 * SendAsync and ReceiveAsync. Those two return the wrapped connection's own tasks.
 */
namespace PRINOZO.FCP.Programmers.Connection
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;

    public class WiredProxyDeviceConnection : ProxyDeviceConnectionBase<IWiredDeviceConnection>, IWiredDeviceConnection
    {
        public WiredProxyDeviceConnection(IWiredDeviceConnection wrappedConnection, ICategorizedLogger logger)
            : base(wrappedConnection, logger)
        { }

        public PRINOZO.Common.ComponentFramework.Data.Side Side { get { return Connection.Side; } }

        public bool IsWireless { get { return Connection.IsWireless; } }

        public PRINOZO.Common.ComponentFramework.Data.DeviceAddress DeviceAddress { get { return Connection.DeviceAddress; } }

        public DateTimeOffset ConnectionStartTime { get { return Connection.ConnectionStartTime; } }

        public uint MaximumMessageLengthBytes { get { return Connection.MaximumMessageLengthBytes; } }

        public IHasSerialNumber ProgrammerId { get { return Connection.ProgrammerId; } }

        public void Send(IEnumerable<byte> buffer, int? i2CAddress = null)
        {
            // Blocks until the wrapped connection's send task completes.
            this.SendAsync(buffer, i2CAddress).AwaitSynchronously();
        }

        public Task SendAsync(IEnumerable<byte> buffer, int? i2CAddress = null)
        {
            return Connection.SendAsync(buffer, i2CAddress);
        }

        public byte[] Receive(int byteCount, int? i2CAddress = null)
        {
            return this.ReceiveAsync(byteCount, i2CAddress).AwaitSynchronously();
        }

        public Task<byte[]> ReceiveAsync(int byteCount, int? i2CAddress = null, bool allowLogging = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Connection.ReceiveAsync(byteCount, i2CAddress, allowLogging, cancellationToken);
        }

        public bool IsConnected()
        {
            // Uses the wrapped connection's synchronous IsConnected, rather than waiting on
            // IsConnectedAsync as Send and Receive wait on their async forms.
            return Connection.IsConnected();
        }

        public Task<bool> IsConnectedAsync()
        {
            return Connection.IsConnectedAsync();
        }

        public Task<bool> IsZenrovioAidAsync()
        {
            return Connection.IsZenrovioAidAsync();
        }
    }
}
