/*
 * Base for connection wrappers that hold a wrapped connection and a disposable task queue, and
 * send connection work through that queue. Identity properties are read straight from the wrapped
 * connection, while IsConnectedAsync runs on the queue. The RunTaskAsync overloads let callers put
 * their own work on the same queue. Disposing releases both the connection and the queue, once.
 */
namespace PRINOZO.FCP.Programmers.Connection
{
    using System;
    using System.Threading.Tasks;

    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;

    /// <summary>Synchronizes access to programmer and device connections and to programmers.</summary>
    /// <remarks>
    /// Don't expose this class in interfaces externally because the type needs to be hidden for the sake of Components.
    /// </remarks>
    public abstract class TransactionalDeviceConnectionBase<TConnection> : IDeviceConnection, ITaskQueue
        where TConnection : class, IDeviceConnection
    {
        /// <summary>
        /// Set on the first Dispose call so that later calls return at once.
        /// </summary>
        private bool _disposed;

        protected TConnection Connection;

        /// <summary>
        /// All queued work in this class and its subclasses goes through this one queue, which the
        /// constructor receives.
        /// </summary>
        protected readonly IDisposableTaskQueue DeviceQueue;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionalDeviceConnectionBase{TConnection}"/> class.
        /// </summary>
        /// <param name="connection">The wrapped connection.</param>
        /// <param name="deviceQueue">Task queue for device communications.</param>
        protected TransactionalDeviceConnectionBase(TConnection connection, IDisposableTaskQueue deviceQueue)
        {
            this.Connection = connection;
            this.DeviceQueue = deviceQueue;
        }

        public Side Side { get { return Connection.Side; } }

        public bool IsWireless { get { return Connection.IsWireless; } }

        public DeviceAddress DeviceAddress { get { return Connection.DeviceAddress; } }

        public DateTimeOffset ConnectionStartTime { get { return Connection.ConnectionStartTime; } }

        public IHasSerialNumber ProgrammerId { get { return Connection.ProgrammerId; } }

        public bool IsConnected()
        {
            // Blocks the caller until the queued IsConnectedAsync has run.
            return IsConnectedAsync().AwaitSynchronously();
        }

        public Task<bool> IsConnectedAsync()
        {
            return DeviceQueue.RunTaskAsync(() => Connection.IsConnectedAsync());
        }

        public Task RunTaskAsync(Action action)
        {
            return DeviceQueue.RunTaskAsync(action);
        }

        public Task RunTaskAsync(Func<Task> func)
        {
            return DeviceQueue.RunTaskAsync(func);
        }

        public Task<T> RunTaskAsync<T>(Func<T> func)
        {
            return DeviceQueue.RunTaskAsync(func);
        }

        public Task<T> RunTaskAsync<T>(Func<Task<T>> func)
        {
            return DeviceQueue.RunTaskAsync(func);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the connection before the queue; a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            _disposed = true;

            Connection.Dispose();
            DeviceQueue.Dispose();
        }

        public Task<bool> IsZenrovioAidAsync()
        {
            // Calls the wrapped connection directly, without the queue.
            return Connection.IsZenrovioAidAsync();
        }
    }
}
