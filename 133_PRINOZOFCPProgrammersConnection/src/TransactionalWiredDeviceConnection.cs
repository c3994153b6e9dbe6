/*
 * Wired counterpart of the BLE wrapper. SendAsync and ReceiveAsync run the wrapped connection's
 * transfers on DeviceQueue, and Send and Receive block until the queued transfer finishes.
 * MaximumMessageLengthBytes is read directly from the wrapped connection.
 */
namespace PRINOZO.FCP.Programmers.Connection
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using PRINOZO.Common.Extensions.System;

    public class TransactionalWiredDeviceConnection : TransactionalDeviceConnectionBase<IWiredDeviceConnection>, IWiredDeviceConnection
    {
        public TransactionalWiredDeviceConnection(IWiredDeviceConnection connection, ICommunicationQueue deviceQueue)
            : base(connection, deviceQueue)
        { }

        public uint MaximumMessageLengthBytes
        {
            get { return this.Connection.MaximumMessageLengthBytes; }
        }

        public void Send(IEnumerable<byte> buffer, int? i2CAddress = null)
        {
            // Blocks the caller; i2CAddress defaults to null and is passed through unchanged.
            this.SendAsync(buffer, i2CAddress).AwaitSynchronously();
        }

        public Task SendAsync(IEnumerable<byte> buffer, int? i2CAddress = null)
        {
            return this.DeviceQueue.RunTaskAsync(() => this.Connection.SendAsync(buffer, i2CAddress));
        }

        public byte[] Receive(int byteCount, int? i2CAddress = null)
        {
            return this.ReceiveAsync(byteCount, i2CAddress).AwaitSynchronously();
        }

        /// <summary>
        /// The cancellation token goes only to the wrapped ReceiveAsync, not to RunTaskAsync.
        /// allowLogging is passed through as given.
        /// </summary>
        public Task<byte[]> ReceiveAsync(int byteCount, int? i2CAddress = null, bool allowLogging = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            return this.DeviceQueue.RunTaskAsync(() => this.Connection.ReceiveAsync(byteCount, i2CAddress, allowLogging, cancellationToken));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
