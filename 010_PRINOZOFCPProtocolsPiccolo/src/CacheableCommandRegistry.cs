/*
 * Keeps a list of commands whose responses are cached, and clears every cached response when a
 * Bluetooth LE connection reports a disconnect. Only a connection that is an IBleDeviceConnection
 * gets subscribed, so for any other connection the list is never cleared here. Registration and
 * clearing share one lock, and Dispose unsubscribes from the event.
 */
using System;
using System.Collections.Generic;

using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public class CacheableCommandRegistry : ICacheableCommandRegistry, IDisposable
    {
        private readonly IBleDeviceConnection _deviceConnection;
        private readonly List<ICommandWithCachedResponse> _cacheableCommands = new List<ICommandWithCachedResponse>();
        private readonly object _cacheLock = new object();

        public CacheableCommandRegistry(IDeviceConnection deviceConnection)
        {
            // Need to support serial devices as well.
            this._deviceConnection =
                deviceConnection.ThrowIfNull(nameof(deviceConnection)) as IBleDeviceConnection;
            if (this._deviceConnection != null)
            {
                this._deviceConnection.Disconnected += this.DeviceConnectionOnDisconnected;
            }
        }

        private void DeviceConnectionOnDisconnected(object sender, BluetoothDeviceDisconnectedEventArgs e)
        {
            lock (this._cacheLock)
            {
                // The lock stops a registration from changing the list while ForEach walks it.
                this._cacheableCommands.ForEach(c => c.ClearCachedResponse());
            }
        }

        public void RegisterCacheableCommand(ICommandWithCachedResponse command)
        {
            lock (this._cacheLock)
            {
                // Duplicates are not checked, so a command registered twice is cleared twice.
                this._cacheableCommands.Add(command);
            }
        }

        public void Dispose()
        {
            if (this._deviceConnection != null)
            {
                this._deviceConnection.Disconnected -= this.DeviceConnectionOnDisconnected;                
            }
        }
    }
}
