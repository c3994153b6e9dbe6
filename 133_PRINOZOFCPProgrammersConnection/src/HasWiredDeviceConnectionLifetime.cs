using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using System;

namespace PRINOZO.FCP.Programmers.Connection
{
    /// <summary>Removes a wired device connection from its programmer's connection map when disposed.</summary>
    /// <remarks>
    /// This class may not be suitable for multiple inheritance being it does not call <c>base.Dispose()</c>.
    /// That said, this doesn't have to be a terminal base class, and there aren't any interfaces involved, so if
    /// multiple inheritance of disposables is required, this class can be added to the inheritance chain at the
    /// appropriate state without the need for the other classes to interact/ use this interface.
    /// </remarks>
    public class HasWiredDeviceConnectionLifetime : IDisposable
    {
        private readonly IRemoveFromWiredProgrammerConnectionMap _connectionMap;
        private readonly Side _connectionSide;
        private bool _disposedValue;

        private readonly object _disposedLock = new object();

        /// <summary>Default constructor</summary>
        /// <remarks>
        /// The derived class is required to pass the map to remove itself from and the side being connected.
        /// </remarks>
        /// <param name="connectionMap">Map to remove the connection and side from</param>
        /// <param name="connectionSide">The side that this connection is to.</param>
        /// <exception cref="ArgumentOutOfRangeException">If connectionSide is not hard left or right.</exception>
        public HasWiredDeviceConnectionLifetime(IRemoveFromWiredProgrammerConnectionMap connectionMap,
            Side connectionSide)
        {
            connectionMap.ThrowIfNull(nameof(connectionMap));

            // Unspecified or any other side is rejected because the map holds only left and right
            // entries.
            if (connectionSide != Side.Left && connectionSide != Side.Right)
                throw new ArgumentOutOfRangeException(nameof(connectionSide), "A wired programmer's connection to a device must be either the left or right side.");

            _connectionMap = connectionMap;
            _connectionSide = connectionSide;
        }
        
        /// <inheritdoc />
        protected virtual void Dispose(bool disposing)
        {
            // The flag is set under the lock so a concurrent or repeated dispose removes the entry
            // at most once.
            lock (_disposedLock)
            {
                if (_disposedValue)
                    return;

                _disposedValue = true;
            }

            // Runs outside the lock, so the map call cannot deadlock against the disposed check.
            _connectionMap.RemoveFromProgrammerConnectionMap(_connectionSide);
        }
        
        /// <summary>Check whether or not this object has been disposed.</summary>
        /// <remarks>For use in derived classes.</remarks>
        /// <returns>TRUE if any of the overridden <see cref="Dispose()"/> method overloads have been called.</returns>
        protected bool GetIsDisposed()
        {
            lock (_disposedLock)
            {
                return _disposedValue;
            }
        }
        
        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
