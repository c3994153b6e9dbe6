using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using Nito.AsyncEx;
using System;

namespace PRINOZO.FCP.Programmers.Connection
{
    /// <summary>Provides a container for cached data sets, clearing their contents on disconnect.</summary>
    public abstract class PerConnectionCache<T> 
        : IDependencyResolutionListener, IDisposable
        where T : class
    {
        /// <summary>
        /// Derived classes must hold this lock when reading or filling the cached state so a
        /// disconnect cannot clear it midway.
        /// </summary>
        protected readonly AsyncLock CacheLock = new AsyncLock();

        protected T CachedAidState;
        private bool _disableCaching;

        [NeedsDependency(Required = false)]
        private readonly IBleDeviceConnection _bleDeviceConnection;

        [NeedsDependency(Required = false)]
        private ICategorizedLogger _logger;

        protected PerConnectionCache() { }

        public void OnDependenciesResolved()
        {
            if (_bleDeviceConnection != null)
            {
                // Without a connection dependency the cache is never cleared on disconnect, only
                // on dispose.
                _bleDeviceConnection.Disconnected += OnDisconnected;
            }
            if (_logger == null)
            {
                _logger = Logger.Common().BindCategory("Protocol");
            }
        }

        private void OnDisconnected(object sender, BluetoothDeviceDisconnectedEventArgs e)
        {
            // Raised on the connection's thread; blocks on the same lock as derived readers.
            using (CacheLock.Lock())
            {
                CachedAidState = null;
            }
        }

        protected bool TryGetCachedValue(out T cachedValue)
        {
            // Misuse after dispose is only logged; the method still reports no cached value.
            if (_disableCaching)
            {
                _logger.Warn("TryGetCachedValue was called on a command instance after the containing protocol was disposed. Commands owned by a disposed protocol instance should not be used, this is a bug.");
            }

            cachedValue = CachedAidState;
            // Reads the field without the lock; callers should hold the cache lock.
            return (!_disableCaching && CachedAidState != null);
        }

        public void Dispose()
        {
            using (CacheLock.Lock())
            {
                CachedAidState = null;
                // Set under the lock so no later lookup returns a value once disposal begins.
                _disableCaching = true;
            }

            if (_bleDeviceConnection != null)
            {
                _bleDeviceConnection.Disconnected -= OnDisconnected;
            }
            // Called with true from here only; there is no finalizer.
            Dispose(true);
        }
        
        /// <summary>
        /// When overridden in a derived class, this method must release all manually-handled resources.
        /// </summary>
        /// <param name="disposing">
        /// This must be TRUE to support disposal of managed objects. If this method is called from a finalizer (to
        /// release unmanaged resources in the derived class), then this value must be false.
        /// </param>
        protected virtual void Dispose(bool disposing) { }
    }
}
