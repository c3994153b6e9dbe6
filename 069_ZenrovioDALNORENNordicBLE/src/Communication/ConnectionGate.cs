/*
 * Tracks the set of live peripheral connections and a flag that decides whether new connections
 * may be created. Every member takes the same AsyncLock, so the set and the flag change one caller
 * at a time. ReportConnectionClosed is the only member that waits for the lock synchronously. The
 * flag starts shut, and ClearConnectionMapIfShut requires MarkGateAsShut to have run first.
 * CloseAllActiveConnections asks each peripheral to close but does not itself remove entries;
 * removal happens through the report methods or the clear.
 */
using Nito.AsyncEx;
using Zenrovio.DALNOREN.NordicBLE.Peripheral;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial;
using Microsoft.Extensions.Logging;
using Zenrovio.DALNOREN.NordicBLE.Logging;
using System.Collections.Concurrent;
using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.Communication
{
    public class ConnectionGate : IConnectionGate
    {
        private readonly HashSet<IBLEPeripheral> _activeConnections = new HashSet<IBLEPeripheral>();
        /// <summary>
        /// Defaults to false, so CheckIsGateOpenAndWaitForAccess throws until MarkGateAsOpen has
        /// run.
        /// </summary>
        private bool _gateOpen;
        private readonly AsyncLock _instanceLock = new AsyncLock();

        public async Task AddLiveConnection(IBLEPeripheral peripheral)
        {
            using (await _instanceLock.LockAsync().ConfigureAwait(false))
            {
                // A peripheral added twice stays as one entry, as judged by its own equality.
                _activeConnections.Add(peripheral);
            }
        }

        public async Task MarkGateAsOpen(CancellationToken token)
        {
            using (await _instanceLock.LockAsync(token).ConfigureAwait(false))
            {
                _gateOpen = true;
            }
        }

        public async Task MarkGateAsShut(CancellationToken token)
        {
            using (await _instanceLock.LockAsync(token).ConfigureAwait(false))
            {
                _gateOpen = false;
            }
        }

        /// <summary>
        /// Blocks the calling thread until the lock is free. Removing a peripheral that is not in
        /// the set does nothing.
        /// </summary>
        public void ReportConnectionClosed(IBLEPeripheral peripheral)
        {
            using (_instanceLock.Lock())
            {
                _activeConnections.Remove(peripheral);
            }
        }

        public async Task ReportConnectionClosedAsync(IBLEPeripheral peripheral)
        {
            using (await _instanceLock.LockAsync().ConfigureAwait(false))
            {
                _activeConnections.Remove(peripheral);
            }
        }

        /// <summary>
        /// Waits only to acquire the lock, then throws InvalidOperationException if the gate is
        /// shut. Nothing is held after it returns, so the gate can shut right afterwards.
        /// </summary>
        public async Task CheckIsGateOpenAndWaitForAccess(CancellationToken token)
        {
            using (await _instanceLock.LockAsync(token).ConfigureAwait(false))
            {
                if (!_gateOpen)
                {
                    throw new InvalidOperationException("Cannot create a new connection, the connection to the dongle is closed.");
                }
            }
        }

        public async Task CloseAllActiveConnections()
        {
            IBLEPeripheral[] connections;
            using (await _instanceLock.LockAsync().ConfigureAwait(false))
            {
                // A snapshot is copied under the lock and the lock is released before any close
                // runs. This lets a close call back into this gate, since AsyncLock is not
                // reentrant, and keeps concurrent removals from changing the loop.
                connections = _activeConnections.ToArray();
            }
            foreach (var conn in connections)
            {
                try
                {
                    // Exceptions are discarded so that one failing close does not stop the
                    // remaining peripherals from being closed.
                    await conn.CloseConnection().ConfigureAwait(false);
                }
                catch { }
            }
        }

        public async Task ClearConnectionMapIfShut()
        {
            using (await _instanceLock.LockAsync().ConfigureAwait(false))
            {
                // The set can be emptied only while the gate is shut, so no AddLiveConnection is
                // expected to race the clear.
                if (_gateOpen)
                {
                    throw new InvalidOperationException("Cannot clear map of all active connections while more connections can be added.");
                }
                _activeConnections.Clear();
            }
        }
    }
}
