/*
 * Wraps one device connection of the generic type, holds it for derived classes, and lets callers
 * swap it at run time. The constructor and ReplaceActiveConnection both reject null. Whenever a
 * connection is stored, the class checks whether it is itself a proxy and logs a warning, but
 * still accepts it.
 */
namespace PRINOZO.FCP.Programmers.Connection
{
    using System;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;

    public class ProxyDeviceConnectionBase<TConnection> : IProxyDeviceConnection
    where TConnection : class, IDeviceConnection
    {
        private readonly ICategorizedLogger _logger;

        protected TConnection Connection;

        protected ProxyDeviceConnectionBase(TConnection wrappedConnection, ICategorizedLogger logger)
        {
            _logger = logger.ThrowIfNull(nameof(logger));
            Connection = wrappedConnection.ThrowIfNull(nameof(wrappedConnection));
            WarnIfWrappingProxy();
        }

        public virtual void ReplaceActiveConnection(IDeviceConnection connection)
        {
            connection.ThrowIfNull(nameof(connection));

            // The type check runs before anything is disposed. A connection of the wrong type
            // throws here and leaves the current connection in place and usable.
            if (!(connection is TConnection concreteConnection))
            {
                var invalidOpException = new InvalidOperationException(FormattableString.Invariant(
                  $"Expecting a connection of type {typeof(TConnection).Name}, but received type {connection.GetType().Name}."));
                throw invalidOpException;
            }

            // The old connection is disposed before the new one is stored, so the proxy owns
            // whatever it currently wraps.
            Connection.Dispose();
            Connection = concreteConnection;
            WarnIfWrappingProxy();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The base version releases nothing, so Dispose() on its own leaves Connection undisposed.
        /// Derived classes override this to release resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        { }

        private void WarnIfWrappingProxy()
        {
            // This only logs a warning and never blocks, so nested proxies still work.
            if (Connection is IProxyDeviceConnection)
            {
                _logger.Warn(FormattableString.Invariant($"Avoid wrapping an {nameof(IProxyDeviceConnection)} in another {nameof(IProxyDeviceConnection)}."));
            }
        }
    }
}
