/*
 * Tracks one device connection and two statuses: an instrument status for whether the link is up,
 * and a fitting status that GetNextFittingConnectionStatus recomputes after every instrument
 * status change. UpdateConnectionAsync installs a connection, subscribes to its drop and signal
 * events and sets the first status. CloseConnection unsubscribes, disposes the connection and
 * reports NotConnected. VerifyInstrumentConnectionStatusAsync queries the device again.
 * _deviceConnectionLock guards only the connection field, while _lock serializes status checks
 * with the drop handler. Moves toward disconnection raise their events on the thread pool; other
 * changes raise them on the caller's thread.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using Nito.AsyncEx;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;

namespace ProFit.Framework.Communications.Connection
{
    public class DeviceConnectionManager : IDeviceConnectionManager
    {
        #region Construction
        /// <summary>
        /// The callback runs on every fitting status recomputation, not once, so its answer can
        /// change over the manager's lifetime.
        /// </summary>
        public DeviceConnectionManager(Func<bool> fittingIsRecoverable)
        {
            _fittingIsRecoverable = fittingIsRecoverable.ThrowIfNull(nameof(fittingIsRecoverable));

            InstrumentConnectionStatus = InstrumentConnectionStatus.NotConnected;
            FittingConnectionStatus = FittingConnectionStatus.NotConnected;

            _log = BasicLogManager.GetLogger<DeviceConnectionManager>();
        }
        #endregion

        #region IDeviceConnectionManager Implementation
        #region  Events
        public event EventHandler<InstrumentConnectionStatusEventArgs> InstrumentConnectionStatusChanged;
        public event EventHandler<FittingConnectionStatusEventArgs> FittingConnectionStatusChanged;
        public event EventHandler DeviceConnectionChanged;
        public event EventHandler<double> SignalStrengthChanged;
        #endregion

        #region Properties
        public virtual IProFitDeviceConnection DeviceConnection
        {
            get
            {
                // AsyncLock is not reentrant, so code that already holds _deviceConnectionLock
                // must read _deviceConnection directly instead of this property.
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
                }
            }
        }

        public InstrumentConnectionStatus InstrumentConnectionStatus
        {
            get => _instrumentConnectionStatus;
            protected set
            {
                // Only a real change goes on from here; assigning the current value raises nothing
                // and leaves the fitting status alone.
                if (_instrumentConnectionStatus != value)
                {
                    InstrumentConnectionStatus oldStatus = _instrumentConnectionStatus;

                    // don't fire a connected event if we don't have a connection
                    if (DeviceConnection == null || DeviceConnection.IsClosed)
                    {
                        // A Connected request while the connection is missing or closed is dropped
                        // without notice: the old instrument status and the fitting status both
                        // stay as they were.
                        if (value == InstrumentConnectionStatus.Connected)
                        {
                            return;
                        }
                    }

                    _instrumentConnectionStatus = value;
                    Logger.Common().Debug("Connection", $"Connection Status Changed : {value}. Device: {(DeviceConnection as IHasDeviceAddress)?.DeviceAddress}, Hash: {(DeviceConnection as object)?.GetHashCode()}");

                    // Fire events on a different thread so that the programmer does not get hung
                    if (value == InstrumentConnectionStatus.NotConnected)
                    {
                        // Handlers for NotConnected may therefore run after this setter, and the
                        // fitting status update below, have already returned.
                        Task.Run(() => InstrumentConnectionStatusChanged?.Invoke(this, new InstrumentConnectionStatusEventArgs(oldStatus, value)));
                    }
                    else
                    {
                        InstrumentConnectionStatusChanged?.Invoke(this, new InstrumentConnectionStatusEventArgs(oldStatus, value));
                    }

                    // The fitting status is recomputed after every instrument change. For example,
                    // ConnectedInFitting with the instrument going NotConnected becomes
                    // DisconnectedRecoverable if the recoverable callback returns true, and
                    // PermanentlyDisconnected otherwise, provided IsInFitting counts it as in
                    // fitting.
                    FittingConnectionStatus = GetNextFittingConnectionStatus();
                }
            }
        }

        public FittingConnectionStatus FittingConnectionStatus
        {
            get => _fittingConnectionStatus;
            private set
            {
                if (_fittingConnectionStatus != value)
                {
                    var oldStatus = _fittingConnectionStatus;
                    _fittingConnectionStatus = value;
                    Logger.Common().Debug("Connection", $"FittingConnectionStatus Changed : {value}. Device: {(DeviceConnection as IHasDeviceAddress)?.DeviceAddress}, Hash: {(DeviceConnection as object)?.GetHashCode()}");

                    // Fire events on a different thread so that the programmer does not get hung
                    if (oldStatus.IsConnected() && !value.IsConnected())
                    {
                        // Only a drop from a connected status to a disconnected one, as judged by
                        // IsConnected, is raised asynchronously. Connecting, or moving between two
                        // connected or two disconnected statuses, is raised inline.
                        Task.Run(() => FittingConnectionStatusChanged?.Invoke(this, new FittingConnectionStatusEventArgs(oldStatus, value)));
                    }
                    else
                    {
                        FittingConnectionStatusChanged?.Invoke(this, new FittingConnectionStatusEventArgs(oldStatus, value));
                    }
                }
            }
        }

        public double SignalStrength
        {
            get => _signalStrength;
            protected set
            {
                // NaN never compares equal to itself, so assigning NaN always raises
                // SignalStrengthChanged, even when the value is already NaN.
                if (value != _signalStrength)
                {
                    _signalStrength = value;
                    SignalStrengthChanged?.Invoke(this, value);
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// With sync true, a changed result is written to InstrumentConnectionStatus, which fires
        /// events and updates the fitting status. With sync false, the device is only queried and
        /// the result returned, and state is left as it was.
        /// </summary>
        public async Task<InstrumentConnectionStatus> VerifyInstrumentConnectionStatusAsync(bool sync = true)
        {
            _log.Debug($"Verifying instrument connection status. Side: {DeviceConnection?.Side}");
            // Holding _lock keeps this check from interleaving with UpdateConnectionAsync,
            // SetFittingConnectionStatus, the drop handler or another verification.
            using (await _lock.LockAsync())
            {
                _log.Debug($"Acquired lock to verify instrument connection status. Side: {DeviceConnection?.Side}");

                if (!sync)
                {
                    // Connection_Disconnected reads this flag, and the finally below clears it
                    // before _lock is released.
                    _suppressDisconnectEvent = true;
                }

                try
                {
                    var newValue = InstrumentConnectionStatus.NotConnected;

                    // A null or closed connection skips the device query and reports NotConnected;
                    // only a positive IsVerifiedConnectedAsync answer yields Connected.
                    if (DeviceConnection is { IsClosed: false } deviceConnection)
                    {
                        if (await deviceConnection.IsVerifiedConnectedAsync().ConfigureAwait(false))
                        {
                            newValue = InstrumentConnectionStatus.Connected;
                        }
                    }

                    if (sync && InstrumentConnectionStatus != newValue)
                    {
                        InstrumentConnectionStatus = newValue;
                    }

                    _log.Debug($"Finished verifying instrument connection status. Status: {newValue}, Sync: {sync}, Side: {DeviceConnection?.Side}");
                    return newValue;
                }
                finally
                {
                    _suppressDisconnectEvent = false;
                }
            }
        }

        /// <summary>
        /// The fitting status is read after a synchronizing verify, so it reflects any instrument
        /// change that verify applied.
        /// </summary>
        public async Task<FittingConnectionStatus> VerifyFittingConnnectionStatusAsync()
        {
            await VerifyInstrumentConnectionStatusAsync();
            return FittingConnectionStatus;
        }

        #endregion
        #endregion

        #region Methods
        protected bool FittingIsRecoverable => _fittingIsRecoverable();

        /// <summary>
        /// PermanentlyDisconnected, LiveDisconnectedMode and DisconnectedRecoverable are sticky
        /// here: instrument changes never move the fitting status out of them. Only
        /// SetFittingConnectionStatus, which still refuses to leave PermanentlyDisconnected, or
        /// ResetDeviceConnectionManager can.
        /// </summary>
        protected virtual FittingConnectionStatus GetNextFittingConnectionStatus()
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

            // set the fitting connection status to NotConnected if the fitting is not setup or PCCS is not connected
            if (!inFitting)
            {
                return FittingConnectionStatus.NotConnected;
            }

            // Disconnected while in fitting: with a recoverable fitting, ConnectedInFitting
            // becomes DisconnectedRecoverable and any other in-fitting status is kept as it is;
            // otherwise the result is PermanentlyDisconnected.
            if (FittingIsRecoverable)
            {
                return FittingConnectionStatus != FittingConnectionStatus.ConnectedInFitting ? FittingConnectionStatus : FittingConnectionStatus.DisconnectedRecoverable;
            }

            return FittingConnectionStatus.PermanentlyDisconnected;
        }

        /// <summary>
        /// Allows specific fitting configurations to override the fitting connection status
        /// </summary>
        /// <param name="status"></param>
        public void SetFittingConnectionStatus(FittingConnectionStatus status)
        {
            // These checks run before _lock is taken and read the statuses unlocked; each failure
            // throws before any state changes.
            if (InstrumentConnectionStatus != InstrumentConnectionStatus.Connected && status.IsConnected())
            {
                throw new InvalidOperationException("Attempt to set the FittingConnectionStatus to a value that requires a connection when the device is disconnected. ");
            }

            if (FittingConnectionStatus == FittingConnectionStatus.PermanentlyDisconnected && status != FittingConnectionStatus.PermanentlyDisconnected)
            {
                throw new InvalidOperationException("Attempt to set the FittingConnectionStatus once PermanentlyDisconnected, the fitting status can not change.");
            }

            if (FittingConnectionStatus == FittingConnectionStatus.LiveDisconnectedMode && status == FittingConnectionStatus.DisconnectedRecoverable)
            {
                throw new InvalidOperationException("Attempt to set the FittingConnectionStatus to DisconnectedRecoverable from LiveDisconnectedMode.");
            }

            using (_lock.Lock())
            {
                // if the status is not connected then make sure the InstrumentConnectionStatus is NotConnected
                if (InstrumentConnectionStatus == InstrumentConnectionStatus.Connected && !status.IsConnected() && DeviceConnection.IsClosed)
                {
                    InstrumentConnectionStatus = InstrumentConnectionStatus.NotConnected;
                }
            }

            FittingConnectionStatus = status;
        }

        /// <summary>
        /// Writes the backing fields directly, so no change events fire, no lock is taken and the
        /// connection's event subscriptions are left alone. It refuses to run while an open
        /// connection is held.
        /// </summary>
        public virtual void ResetDeviceConnectionManager()
        {
            if (_deviceConnection is {IsClosed: false})
            {
                throw new InvalidOperationException("Cannot reset the DeviceConnectionManager if the connection is not closed.");
            }

            _deviceConnection = null;
            _instrumentConnectionStatus = InstrumentConnectionStatus.NotConnected;
            _fittingConnectionStatus = FittingConnectionStatus.NotConnected;
        }

        /// <summary>
        /// Passing the connection already held does nothing and raises no events. Otherwise any
        /// previous connection is closed first, which itself raises DeviceConnectionChanged and
        /// reports NotConnected, before the new one is stored.
        /// </summary>
        public async Task UpdateConnectionAsync(IProFitDeviceConnection connection)
        {
            if (DeviceConnection == connection)
            {
                return;
            }

            if (DeviceConnection != null)
            {
                CloseConnection();
            }

            DeviceConnection = connection;

            if (connection != null)
            {
                // Subscribing before the status query means a drop during IsConnectedAsync is
                // still delivered, but its handler waits on _lock until the status below has been
                // set.
                connection.ConnectionDropped += Connection_Disconnected;
                connection.SignalStrengthChanged += Connection_SignalStrengthChanged;

                SignalStrength = connection.SignalStrength;

                Logger.Common().Debug("Connection", $"ProFit is connected to device: {connection.DeviceAddress}, Hash: {connection.GetHashCode()}");

                using (await _lock.LockAsync())
                {
                    // This uses IsConnectedAsync, not the verified check used by
                    // VerifyInstrumentConnectionStatusAsync.
                    bool isConnected = await connection.IsConnectedAsync().ConfigureAwait(false);

                    // RemoteProgrammingSettingsProvider calls UpdateConnection, so don't call VerifyConnectionAsync or OMCReceived will get hit again
                    InstrumentConnectionStatus = isConnected ? InstrumentConnectionStatus.Connected : InstrumentConnectionStatus.NotConnected;
                }
            }

            // This is raised for a null connection as well, so subscribers also learn when the
            // connection was only cleared.
            DeviceConnectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// As an async void event handler, any exception it throws escapes to the synchronization
        /// context instead of to a caller. Waiting on _lock orders it after any verification or
        /// update already in progress.
        /// </summary>
        protected async void Connection_Disconnected(object sender, EventArgs e)
        {
            Logger.Common().Debug("Connection", $"Disconnected event fired. Device: {DeviceConnection.DeviceAddress}, Hash: {DeviceConnection.GetHashCode()}");
            
            using (await _lock.LockAsync())
            {
                if (!_suppressDisconnectEvent)
                {
                    InstrumentConnectionStatus = InstrumentConnectionStatus.NotConnected;
                }
            }
        }

        protected void Connection_SignalStrengthChanged(object sender, double signalStrength)
        {
            SignalStrength = signalStrength;
        }

        /// <summary>
        /// The snapshot is taken once, so the dispose and the close events act on the same instance
        /// even if another thread replaces DeviceConnection meanwhile.
        /// </summary>
        public virtual void CloseConnection()
        {
            IProFitDeviceConnection connection = DeviceConnection; // Just use the property here for thread safety
            bool nullConnection = connection == null;

            if (connection != null)
            {
                Logger.Common().Debug("Connection", $"Closing connection to device: {connection.DeviceAddress}, Hash: {connection.GetHashCode()}");

                // Handlers are removed before Dispose, so a ConnectionDropped raised during
                // disposal does not reach Connection_Disconnected.
                UnsubscribeDeviceConnectionEventsOnClose();
                SignalStrength = double.NaN;

                connection.Dispose();
            }

            if (!nullConnection)
            {
                FireChangedEventsOnClose();
            }
        }

        /// <summary>
        /// Clears the connection before raising DeviceConnectionChanged, so handlers already see
        /// null. It then reports NotConnected, which recomputes the fitting status and raises the
        /// instrument event on the thread pool.
        /// </summary>
        protected void FireChangedEventsOnClose()
        {
            DeviceConnection = null;
            DeviceConnectionChanged?.Invoke(this, EventArgs.Empty);
            InstrumentConnectionStatus = InstrumentConnectionStatus.NotConnected;
        }

        protected void UnsubscribeDeviceConnectionEventsOnClose()
        {
            // Unsubscribes from whatever connection is stored at this moment, which
            // CloseConnection has just captured.
            using (_deviceConnectionLock.Lock())
            {
                if (_deviceConnection != null)
                {
                    _deviceConnection.ConnectionDropped -= Connection_Disconnected;
                    _deviceConnection.SignalStrengthChanged -= Connection_SignalStrengthChanged;
                }
            }
        }
    #endregion

        #region Fields
        /// <summary>
        /// NaN means there is no signal reading; CloseConnection sets it back.
        /// </summary>
        private double _signalStrength = double.NaN;
        private FittingConnectionStatus _fittingConnectionStatus;
        private InstrumentConnectionStatus _instrumentConnectionStatus;
        private readonly Func<bool> _fittingIsRecoverable;
        protected IProFitDeviceConnection _deviceConnection;
        /// <summary>
        /// Guards only _deviceConnection; code that holds _lock takes this lock through the
        /// DeviceConnection property.
        /// </summary>
        protected readonly AsyncLock _deviceConnectionLock = new AsyncLock();
        protected readonly AsyncLock _lock = new AsyncLock();
        /// <summary>
        /// True only during a verification that does not synchronize its result.
        /// </summary>
        private bool _suppressDisconnectEvent;
        private readonly IBasicLog _log;
        #endregion
    }
}
