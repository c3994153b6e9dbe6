/*
 * Wraps another chip connection and runs each send, receive and status read as a task on the
 * device queue. Its blocking overloads wait on the async ones, and only the maximum message length
 * is read straight from the wrapped connection.
 */
namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Programmers;
    using PRINOZO.FCP.Programmers.Connection;

    /// <summary>
    /// Serializes the chip connection's sends, receives and status reads through the device queue. The wrapped
    /// connection gets its own dependencies when this one is resolved.
    /// </summary>
    public class TransactionalEzairoDeviceConnection : TransactionalDeviceConnectionBase<IEzairoDeviceConnection>, IEzairoDeviceConnection
    {
        /// <summary>
        /// Kept in its own field so the attribute can reach it; it is the same object the base
        /// class exposes as Connection.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IEzairoDeviceConnection _wrappedConnection;

        public TransactionalEzairoDeviceConnection(IEzairoDeviceConnection connection, ICommunicationQueue deviceQueue)
            : base(connection, deviceQueue)
        {
            this._wrappedConnection = connection;
        }

        /// <summary>
        /// Read straight through, without going through the queue.
        /// </summary>
        public uint MaximumMessageLengthBytes => this.Connection.MaximumMessageLengthBytes;

        public void Send(IEnumerable<byte> buffer, int? i2CAddress = null)
        {
            // Blocks the calling thread until the queued send has finished.
            this.SendAsync(buffer, i2CAddress).AwaitSynchronously();
        }

        public Task SendAsync(IEnumerable<byte> buffer, int? i2CAddress = null)
        {
            return this.DeviceQueue.RunTaskAsync(() => this.Connection.SendAsync(buffer, i2CAddress));
        }

        public byte[] Receive(int byteCount, int? i2CAddress = null)
        {
            // The blocking receive uses the async defaults: logging allowed and no cancellation
            // token.
            return this.ReceiveAsync(byteCount, i2CAddress).AwaitSynchronously();
        }

        public Task<byte[]> ReceiveAsync(int byteCount, int? i2CAddress = null, bool allowLogging = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The token is handed to the wrapped receive, not to the queue call.
            return this.DeviceQueue.RunTaskAsync(() => this.Connection.ReceiveAsync(byteCount, i2CAddress, allowLogging, cancellationToken));
        }

        public EzairoStatus ReceiveEzairoStatus()
        {
            return this.ReceiveEzairoStatusAsync().AwaitSynchronously();
        }

        public Task<EzairoStatus> ReceiveEzairoStatusAsync()
        {
            return this.DeviceQueue.RunTaskAsync(() => this.Connection.ReceiveEzairoStatusAsync());
        }
    }
}
