/*
 * Connection manager for remote devices whose link can drop and later come back on the same
 * connection object. Instead of disposing a closed connection, it caches it and waits for its
 * ConnectionRestored event, unless the fitting is PermanentlyDisconnected. The restore handler
 * reinstalls the cached connection as DeviceConnection, subscribes to it again and raises
 * RemoteDeviceConnectionRestored so another component can claim the reconnect; if none does, it
 * marks the instrument Connected. Two manual-reset events let WaitForRemoteConnectionRestoredAsync
 * wait first for a connection to be present and then for a restore to have finished.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using Nito.AsyncEx;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.Connection
{
    /// <summary>
    /// In particular cases involving a remote device (A1M3, for instance), the phone will disconnect and reconnect from the Bluetooth LE GATT server
    /// Since we hold the connection and the instrument connection status in this object, events need to be raised to notify ProFit Office that this precess happened, and can be ignored
    /// They are being examined here for transparency
    /// </summary>
    public class RemoteDeviceConnectionManager : DeviceConnectionManager, IRemoteDeviceConnectionManager
    {
        /// <summary>
        /// Holds a closed connection that is waiting for ConnectionRestored, and is subscribed only
        /// to that event.
        /// </summary>
        private IProFitDeviceConnection _remoteDeviceConnection;
        /// <summary>
        /// Set while DeviceConnection is non-null and reset when it is cleared; it starts unset.
        /// </summary>
        private readonly AsyncManualResetEvent _remoteConnectionEstablishedEvent;
        /// <summary>
        /// Starts unset; it is reset when a restore begins and set when it ends, so once set it
        /// stays set until the next restore.
        /// </summary>
        private readonly AsyncManualResetEvent _remoteConnectionIsRestoringEvent;

        public event EventHandler<RemoteConnectionRestoredEventArgs> RemoteDeviceConnectionRestored; 

        public override IProFitDeviceConnection DeviceConnection
        {
            get
            {
                using (_deviceConnectionLock.Lock())
                {
                    return _deviceConnection;
                }
            }
            protected set
            {
                using (_deviceConnectionLock.Lock())
                {
                    _deviceConnection = value;
                    // Updating the event inside the same lock keeps the established signal in step
                    // with every assignment through this property, including the null written by
                    // FireChangedEventsOnClose.
                    if (_deviceConnection == null && (_remoteConnectionEstablishedEvent?.IsSet ?? false))
                    {
                        _remoteConnectionEstablishedEvent.Reset();
                    }
                    else if (_deviceConnection != null && _remoteConnectionEstablishedEvent?.IsSet == false)
                    {
                        _remoteConnectionEstablishedEvent.Set();
                    }
                }
            }
        }

        public RemoteDeviceConnectionManager(Func<bool> fittingIsRecoverable) : base(fittingIsRecoverable)
        {
            _remoteConnectionEstablishedEvent = new AsyncManualResetEvent();
            _remoteConnectionIsRestoringEvent = new AsyncManualResetEvent();
        }

        /// <summary>
        /// Does nothing when no connection is cached. Otherwise it unsubscribes before disposing,
        /// so a late restore cannot reinstall a disposed connection.
        /// </summary>
        public void ClearCachedRemoteDeviceConnection()
        {
            if (_remoteDeviceConnection != null)
            {
                Logger.Common().Debug("Connection", $"Disposing connection to cached remote device : {_remoteDeviceConnection.DeviceAddress}, Hash: {_remoteDeviceConnection.GetHashCode()}");
                _remoteDeviceConnection.ConnectionRestored -= ProFitDeviceConnectionRestoredEventHandler;
                _remoteDeviceConnection.Dispose();
                _remoteDeviceConnection = null;
            }
        }

        /// <summary>
        /// Completes only once a connection is present and a restore handler has finished since the
        /// last restore began; cancelling the token aborts either wait.
        /// </summary>
        public async Task WaitForRemoteConnectionRestoredAsync(CancellationToken token)
        {
            await _remoteConnectionEstablishedEvent.WaitAsync(token).ConfigureAwait(false);
            await _remoteConnectionIsRestoringEvent.WaitAsync(token).ConfigureAwait(false);
        }

        /// <summary>
        /// Same transitions as the base: the sticky disconnected statuses are kept, Connected maps
        /// to Connected or ConnectedInFitting, and a drop while in fitting yields
        /// DisconnectedRecoverable or PermanentlyDisconnected.
        /// </summary>
        protected override FittingConnectionStatus GetNextFittingConnectionStatus()
        {
            if (FittingConnectionStatus == FittingConnectionStatus.PermanentlyDisconnected
                || FittingConnectionStatus == FittingConnectionStatus.LiveDisconnectedMode
                || FittingConnectionStatus == FittingConnectionStatus.DisconnectedRecoverable)
            {
                return FittingConnectionStatus;
            }

            var inFitting = FittingConnectionStatus.IsInFitting();

            if (InstrumentConnectionStatus == InstrumentConnectionStatus.Connected)
            {
                if (!inFitting)
                {
                    return FittingConnectionStatus.Connected;
                }

                return FittingConnectionStatus.ConnectedInFitting;
            }

            if (!inFitting)
            {
                return FittingConnectionStatus.NotConnected;
            }

            if (FittingIsRecoverable)
            {
                return FittingConnectionStatus != FittingConnectionStatus.ConnectedInFitting ? FittingConnectionStatus : FittingConnectionStatus.DisconnectedRecoverable;
            }

            return FittingConnectionStatus.PermanentlyDisconnected;
        }

        /// <summary>
        /// The base throws while an open connection is held, and in that case the cache is left in
        /// place.
        /// </summary>
        public override void ResetDeviceConnectionManager()
        {
            base.ResetDeviceConnectionManager();
            // Disposes the cached connection and unsubscribes its restored handler.
            ClearCachedRemoteDeviceConnection();
        }

        public override void CloseConnection()
        {
            IProFitDeviceConnection connection = DeviceConnection; // Just use the property here for thread safety
            bool nullConnection = connection == null;

            if (connection != null)
            {
                Logger.Common().Debug("Connection", $"Closing connection to remote device: {connection.DeviceAddress}, Hash: {connection.GetHashCode()}");
                
                UnsubscribeDeviceConnectionEventsOnClose();
                SignalStrength = double.NaN;

                // If we're going to be in a 'reconnecting' state, cache this connection and bind to the restored event
                if (FittingConnectionStatus != FittingConnectionStatus.PermanentlyDisconnected)
                {
                    Logger.Common().Debug("Connection", $"Caching connection to remote device: {connection.DeviceAddress}, Hash: {connection.GetHashCode()} (awaiting {nameof(IProFitDeviceConnection.ConnectionRestored)} event)");
                    _remoteDeviceConnection = connection;
                    _remoteDeviceConnection.ConnectionRestored += ProFitDeviceConnectionRestoredEventHandler;
                }
                else
                {
                    Logger.Common().Debug("Connection", $"Disposing connection to remote device: {connection.DeviceAddress}, Hash: {connection.GetHashCode()}");
                    connection.Dispose();
                }
            }

            // Also discards a connection cached by an earlier close once the fitting has become
            // PermanentlyDisconnected.
            if (FittingConnectionStatus == FittingConnectionStatus.PermanentlyDisconnected)
            {
                ClearCachedRemoteDeviceConnection();
            }

            if (!nullConnection)
            {
                FireChangedEventsOnClose();
            }
        }

        /// <summary>
        /// The sender is not used; the handler always restores the connection held in
        /// _remoteDeviceConnection.
        /// </summary>
        private void ProFitDeviceConnectionRestoredEventHandler(object sender, EventArgs e)
        {
            // Resetting first makes callers of WaitForRemoteConnectionRestoredAsync block until
            // this restore finishes; the finally sets it again even if a step throws.
            _remoteConnectionIsRestoringEvent?.Reset();

            try
            {
                _remoteDeviceConnection.ConnectionRestored -= ProFitDeviceConnectionRestoredEventHandler;
                // Assigning through the property also sets the established event.
                DeviceConnection = _remoteDeviceConnection;
                _remoteDeviceConnection = null;

                DeviceConnection.ConnectionDropped += Connection_Disconnected;
                DeviceConnection.SignalStrengthChanged += Connection_SignalStrengthChanged;

                // Used to check if some other component is going to handle the reconnect
                var remoteConnectionRestored = new RemoteConnectionRestoredEventArgs();
                RemoteDeviceConnectionRestored?.Invoke(this, remoteConnectionRestored);
                // A subscriber takes over the reconnect by setting Handled. Otherwise the
                // instrument is marked Connected, which the setter ignores if the restored
                // connection reports closed.
                if (!remoteConnectionRestored.Handled)
                {
                    // _lock serializes this with verification and the drop handler; it is taken
                    // synchronously because this is a plain event handler.
                    using (_lock.Lock())
                    {
                        InstrumentConnectionStatus = InstrumentConnectionStatus.Connected;
                    }
                }
            }
            finally
            {
                _remoteConnectionIsRestoringEvent?.Set();
            }
        }
    }
}
