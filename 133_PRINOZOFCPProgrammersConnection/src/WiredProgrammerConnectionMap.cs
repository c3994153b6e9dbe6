/*
 * Keeps at most one open wired device connection per side, left or right, for one programmer.
 * Connections are opened through the programmer connection and remembered in a dictionary. All
 * access to the map happens under _disposeLock. RemoveFromProgrammerConnectionMap takes a
 * connection out of the map. Dispose marks the map disposed, empties it and disposes every
 * connection still in it.
 */
namespace PRINOZO.FCP.Programmers.Connection
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Logging;

    /// <summary>
    /// Stores the active <see cref="IWiredDeviceConnection"/>s for a programmer. Will delegate requests to a wrapped
    /// connection.
    /// </summary>
    public class WiredProgrammerConnectionMap : IInternalWiredProgrammerConnectionMap
    {
        private readonly ICategorizedLogger _log;
        private readonly ICanOpenWiredDeviceConnection _programmerConnection;
        /// <summary>
        /// Keyed by side; holds only connections opened through OpenDeviceConnection and not yet
        /// removed.
        /// </summary>
        private readonly Dictionary<Side, IWiredDeviceConnection> _connectionMap = new Dictionary<Side, IWiredDeviceConnection>();
        private readonly object _disposeLock = new object();
        private bool _disposedValue; // To detect redundant calls

        /// <inheritdoc/>
        public string SerialNumber => _programmerConnection.SerialNumber;

        public WiredProgrammerConnectionMap(ICanOpenWiredDeviceConnection programmerConnection, ICategorizedLogger log)
        {
            _programmerConnection = programmerConnection;
            _log = log;
        }

        /// <inheritdoc/>
        public IWiredDeviceConnection OpenDeviceConnection(Side side)
        {
            // Checked before taking the lock, so an invalid side throws this exception even after
            // disposal.
            if (side != Side.Left && side != Side.Right)
                throw new ArgumentOutOfRangeException($"{side} must be left or right.");

            lock (_disposeLock)
            {
                if (_disposedValue)
                    throw new ObjectDisposedException("Disposed");

                // Opening a side twice without removing it first throws. For example, opening Left
                // and then Left again fails, while Right still succeeds.
                if (_connectionMap.ContainsKey(side))
                    throw new ArgumentException($"The side {side} already has a connection open.");

                // The programmer connection is opened while the lock is held, so two threads
                // opening the same side cannot both pass the ContainsKey check. If the open
                // throws, nothing is stored.
                var connection = _programmerConnection.OpenDeviceConnection(side);
                _connectionMap[side] = connection;
                return connection;
            }
        }

        /// <inheritdoc/>
        public void RemoveFromProgrammerConnectionMap(Side side)
        {
            lock (_disposeLock)
            {
                // Only forgets the connection and does not dispose it. Removing a side that has no
                // entry does nothing.
                _connectionMap.Remove(side);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            List<IWiredDeviceConnection> allConnections = null;
            lock (_disposeLock)
            {
                if (_disposedValue)
                    return;

                _disposedValue = true;
                if (_connectionMap.Count > 0)
                {
                    // The connections are copied and the map cleared under the lock, then disposed
                    // after the lock is released. Other threads waiting on the lock are not held
                    // up by connection teardown, and they then see the disposed flag.
                    allConnections = new List<IWiredDeviceConnection>(_connectionMap.Values);
                    _connectionMap.Clear();
                }
            }

            if (allConnections != null)
            {
                foreach (var connection in allConnections)
                {
                    // Each failure is logged and ignored, so every remaining connection still gets
                    // disposed.
                    try
                    {
                        connection.Dispose();
                    }
                    catch (Exception ex)
                    {
                        _log.Debug($"Side {connection?.Side}: {ex.Message} caught and swallowed disposing the device connection.", ex);
                    }
                }
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
    }
}
