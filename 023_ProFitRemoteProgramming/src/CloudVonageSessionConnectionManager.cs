using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.BLE.Remote;
using PRINOZO.FCP.Programmers.RemoteProgramming;
using OpenTok;
using ProFit.RemoteProgramming.Serialization;
using ProFit.RemoteProgramming.Data.Interfaces;
using ProFit.RemoteProgramming.Interfaces;
using System;
using System.Threading.Tasks;

namespace ProFit.RemoteProgramming
{
    /// <summary>
    /// Represents connection manager for Fresh connect.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    /// <seealso cref="ProFit.RemoteProgramming.Interfaces.ICloudRemoteSessionConnectionManager" />
    public class CloudVonageSessionConnectionManager : ICloudRemoteSessionConnectionManagerInternal, ICloudRemoteSessionConnectionManager, IDisposable
    {
        #region Class Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudVonageSessionConnectionManager" /> class.
        /// </summary>
        /// <param name="cloudPresetManager">Cloud Preset Manager.</param>
        public CloudVonageSessionConnectionManager(ICloudPresetsManager cloudPresetManager)
        {
            // The manager uses a bound logger of its own.
            _logger = PRINOZO.Common.Logging.Logger.Common().BindCategory(this);
            // The session receives this manager so that device messages it produces are sent back
            // through SendSignalAsync.
            _remoteProgrammingSession = new RemoteProgrammingSession(this);
            _fittingMessageHandler = new FittingMessageHandler(_logger, _remoteProgrammingSession);
            _fittingEventHandler = new FittingEventHandler(_fittingMessageHandler, cloudPresetManager);
            // This object exists for the whole lifetime of the manager and outlives each
            // individual remote session.
            RemoteDeviceConnectionManager = new CloudRemoteDeviceConnectionManager(_remoteProgrammingSession);
        }
        #endregion
        #region IDisposable

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the connection manager.
        /// </summary>
        /// <param name="disposing">Indicates whether or not to dispose the managed members.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // Session events are unsubscribed only when a session exists, because
                // UnsubscribeFromRemoteSessionEvents dereferences RemoteSession.
                if (RemoteSession != null)
                {
                    UnsubscribeFromRemoteSessionEvents();
                    CloseRemoteDeviceConnection();
                    RemoteSession.Dispose();
                    RemoteSession = null;
                }
                // Removing a handler that was never added does nothing, so this is harmless even
                // if the session never connected.
                UnsubscribeFromRemoteFittingEvents();
                _fittingMessageHandler.Dispose();
                _fittingEventHandler.Dispose();
            }

            // The flag is set after teardown, so if an exception is thrown above, a later Dispose
            // call runs the teardown again.
            _isDisposed = true;
        }
        #endregion
        #region Public Events

        /// <summary>
        /// Occurs when the remote session is started.
        /// </summary>
        public event EventHandler RemoteSessionStarted;

        /// <summary>
        /// Occurs when the remote session is disconnected.
        /// </summary>
        public event EventHandler RemoteSessionDisconnected;

        /// <summary>
        /// Occurs when a remote client is connected to the remote session.
        /// </summary>
        public event EventHandler RemoteClientConnected;

        /// <summary>
        /// Occurs when the remote client is disconnected from the remote session.
        /// </summary>
        public event EventHandler RemoteClientDisconnected;

        /// <summary>
        /// Occurs when the remote session has an error.
        /// </summary>
        public event EventHandler RemoteSessionError;

        /// <summary>
        /// Occurs when the request is made to end the remote session.
        /// </summary>
        public event EventHandler EndRemoteSessionRequested;

        /// <summary>
        /// Occurs when the reconnecting status changes.
        /// </summary>
        public event EventHandler<bool> IsReconnectingChanged;

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether a remote client is connected or not.
        /// </summary>
        public bool IsRemoteClientConnected { get; private set; }

        /// <summary>
        /// Gets remote device connection manager for Fresh connect.
        /// </summary>
        public ICloudRemoteDeviceConnectionManager RemoteDeviceConnectionManager { get; }

        /// <summary>
        /// Gets the remote session.
        /// </summary>
        public ICloudVonageSession RemoteSession
        {
            get; private set;
        }

        /// <summary>
        /// Gets a value indicating whether the remote session is being reconnected.
        /// </summary>
        public bool IsReconnecting
        {
            get
            {
                // Reads take the same lock as the reconnection handlers, so a reader sees a
                // consistent value.
                lock (_isReconnectingLock)
                {
                    return _isReconnecting;
                }
            }
            private set
            {
                // The change event is raised only on a real transition, so repeated start or
                // success notifications do not raise it twice.
                if (_isReconnecting == value)
                {
                    return;
                }

                _isReconnecting = value;
                // The event is raised while the caller still holds _isReconnectingLock, so a
                // handler that waits on another thread which reads IsReconnecting can deadlock.
                IsReconnectingChanged?.Invoke(this, value);
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Creates a remote session for the audiologist.
        /// </summary>
        /// <param name="accessKeys">Remote session access keys.</param>
        /// <exception cref="System.InvalidOperationException">
        /// Remote session is already active.
        /// </exception>
        public void CreateRemoteSession(IRemoteSessionAccessKeys accessKeys)
        {
            // Only one session may exist at a time; it must be torn down with
            // DisconnectFromRemoteSessionAsync before a new one is created.
            if (RemoteSession != null)
            {
                RemoteProgrammingHelper.LogErrorAndRaiseException(
                    "Failed to create a remote session since another session is already active.",
                    message => new InvalidOperationException(message),
                    nameof(CreateRemoteSession));
            }

            // Construction starts no network traffic; ConnectToRemoteSession must be called
            // afterwards.
            RemoteSession = new CloudVonageSession(accessKeys, _logger);
            RemoteProgrammingHelper.LogInfo("The vonage remote session is created.", nameof(CreateRemoteSession));
        }

        /// <summary>
        /// Connects to the remote session created earlier for the audiologist.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        /// Unable to connect to the remote session.
        /// </exception>
        public void ConnectToRemoteSession()
        {
            if (RemoteSession == null)
            {
                RemoteProgrammingHelper.LogErrorAndRaiseException(
                    "Failed to connect to a remote session since the session is not created.",
                    message => new InvalidOperationException(message),
                    nameof(ConnectToRemoteSession));
            }

            // A non-null Connection means Connect has already succeeded, and connecting again
            // would subscribe the handlers twice.
            if (RemoteSession.Connection != null)
            {
                RemoteProgrammingHelper.LogErrorAndRaiseException(
                    "Failed to connect to a remote session since the connection is already established.",
                    message => new InvalidOperationException(message),
                    nameof(ConnectToRemoteSession));
            }

            // Handlers are attached before Connect so that the Connected and ConnectionCreated
            // events raised during or right after the connect are not missed.
            SubscribeToRemoteSessionEvents();
            SubscribeToRemoteFittingEvents();

            RemoteSession.Connect();
            RemoteProgrammingHelper.LogInfo("The vonage remote session is connected.", nameof(ConnectToRemoteSession));
        }

        /// <summary>
        /// Disconnects from the remote session.
        /// </summary>
        public async Task DisconnectFromRemoteSessionAsync()
        {
            if (RemoteSession == null)
            {
                return;
            }

            // The end-fitting message is sent while the handlers and the signal queue are still
            // alive; after CloseRemoteDeviceConnection, SendSignalAsync would return without
            // sending anything.
            await SendEndFittingMessageAsync().ConfigureAwait(false);

            // Handlers are detached before the disconnect, so the Disconnected event raised by
            // this call does not raise RemoteSessionDisconnected.
            UnsubscribeFromRemoteSessionEvents();
            UnsubscribeFromRemoteFittingEvents();
            CloseRemoteDeviceConnection();

            // Awaited before Dispose, because disposing first would remove the handler
            // DisconnectAsync relies on and the await would never complete.
            await RemoteSession.DisconnectAsync().ConfigureAwait(false);
            RemoteSession.Dispose();
            RemoteSession = null;

            // Cleared directly, since ConnectionDropped no longer reaches this manager after its
            // handlers were removed.
            IsRemoteClientConnected = false;
            RemoteProgrammingHelper.LogInfo("The vonage remote session is disposed.", nameof(DisconnectFromRemoteSessionAsync));
        }

        /// <summary>
        /// Sends the end fitting message to the remote side.
        /// </summary>
        public async Task SendEndFittingMessageAsync()
        {
            if (IsRemoteClientConnected)
            {
                await _fittingMessageHandler.SendEndFittingMessageAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Performs action when a remote connection is closed for a side programmer.
        /// </summary>
        /// <param name="side">Side programmer for which remote connection is closed.</param>
        /// <exception cref="System.ArgumentException">If the value of side is both.</exception>
        public Task ProcessRemoteDeviceDisconnectedMessageAsync(Side side)
        {
            // Only single-sided values map to a message side, so Both is rejected before any
            // message is built.
            if (side == Side.Both)
            {
                throw new ArgumentException($"Value {side} is not valid. Side must be single side (Left or Right).", nameof(side));
            }

            var messageSide = side == Side.Left ? MessageSide.Left : MessageSide.Right;
            RemoteProgrammingHelper.LogInfo($"Remote connection is going to be closed for {messageSide}.",
                nameof(ProcessRemoteDeviceDisconnectedMessageAsync));

            var messageType = new MessageType(ParentType.RemoteDevice, messageSide, BleEvent.Disconnected.ToString());
            var data = string.Empty;

            // Runs through the same queue as incoming signals, so this is ordered with them. If
            // the queue has not been created, a NullReferenceException is thrown here.
            return _signalsCommunicationQueue.RunTaskAsync(() => ProcessSignal(messageType, data));
        }

        /// <summary>
        /// Sends the cloud signal to audiologist asynchronously.
        /// </summary>
        /// <param name="type">Type of signal.</param>
        /// <param name="data">JSON string representing the data.</param>
        async Task ICloudRemoteSessionConnectionManagerInternal.SendSignalAsync(string type, string data)
        {
            // Before a remote client connects, or after teardown, signals are dropped silently
            // instead of being queued.
            if (_signalsCommunicationQueue == null)
            {
                // _signalsCommunicationQueue is initiated when the fitter's side (audiologist) is connected and will be null otherwise.
                return;
            }
            // Sending through the queue keeps outgoing signals in order with the processing of
            // incoming ones.
            await _signalsCommunicationQueue.RunTaskAsync(() => RemoteSession.SendSignal(type, data)).ConfigureAwait(false);
        }

        #endregion
        #region  Private Methods

        /// <summary>
        /// Subscribes to the events of the remote session.
        /// </summary>
        private void SubscribeToRemoteSessionEvents()
        {
            RemoteSession.Connected += RemoteSessionConnectedEventHandler;
            RemoteSession.Disconnected += RemoteSessionDisconnectedEventHandler;
            RemoteSession.ConnectionCreated += RemoteSessionConnectionCreatedEventHandler;
            RemoteSession.ConnectionDropped += RemoteSessionConnectionDroppedEventHandler;
            RemoteSession.Error += RemoteSessionErrorEventHandler;
            RemoteSession.Signal += RemoteSessionSignalEventHandler;
            RemoteSession.ReconnectionStart += RemoteSession_ReconnectionStart;
            RemoteSession.ReconnectionSuccess += RemoteSession_ReconnectionSuccess;
        }

        /// <summary>
        /// Unsubscribes from the events of the remote session.
        /// </summary>
        private void UnsubscribeFromRemoteSessionEvents()
        {
            RemoteSession.Connected -= RemoteSessionConnectedEventHandler;
            RemoteSession.Disconnected -= RemoteSessionDisconnectedEventHandler;
            RemoteSession.ConnectionCreated -= RemoteSessionConnectionCreatedEventHandler;
            RemoteSession.ConnectionDropped -= RemoteSessionConnectionDroppedEventHandler;
            RemoteSession.Error -= RemoteSessionErrorEventHandler;
            RemoteSession.Signal -= RemoteSessionSignalEventHandler;
            RemoteSession.ReconnectionStart -= RemoteSession_ReconnectionStart;
            RemoteSession.ReconnectionSuccess -= RemoteSession_ReconnectionSuccess;
        }

        /// <summary>
        /// Handles the event which is triggered when the connected status of the active remote session changes.
        /// </summary>
        /// <param name="sender">Object which raised the event.</param>
        /// <param name="eventArgs">Event data.</param>
        private void RemoteSessionConnectedEventHandler(object sender, EventArgs eventArgs)
        {
            RemoteSessionStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the event which is triggered when the disconnected status of the active remote session changes.
        /// </summary>
        /// <param name="sender">Object which raised the event.</param>
        /// <param name="eventArgs">Event data.</param>
        private void RemoteSessionDisconnectedEventHandler(object sender, EventArgs eventArgs)
        {
            RemoteSessionDisconnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the event which is triggered when a new connection is created in the active remote session.
        /// </summary>
        /// <param name="sender">Object which raised the event.</param>
        /// <param name="eventArgs">Event data.</param>
        private void RemoteSessionConnectionCreatedEventHandler(object sender, Session.ConnectionEventArgs eventArgs)
        {
            IsRemoteClientConnected = true;
            RemoteClientConnected?.Invoke(this, EventArgs.Empty);
            // Device setup runs after subscribers have been told that the remote client connected.
            InitializeRemoteDeviceConnectionIfRequired();
        }

        /// <summary>
        /// Handles the event which is triggered when an existing connection is dropped in the active remote session.
        /// </summary>
        /// <param name="sender">Object which raised the event.</param>
        /// <param name="eventArgs">Event data.</param>
        private void RemoteSessionConnectionDroppedEventHandler(object sender, Session.ConnectionEventArgs eventArgs)
        {
            IsRemoteClientConnected = false;
            // The programming session is informed before subscribers learn that the client
            // disconnected.
            _remoteProgrammingSession.OnRemoteSessionClosed();
            RemoteClientDisconnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the event which is triggered when an error happens in the active remote session.
        /// </summary>
        /// <param name="sender">Object which raised the event.</param>
        /// <param name="eventArgs">Event data.</param>
        private void RemoteSessionErrorEventHandler(object sender, Session.ErrorEventArgs eventArgs)
        {
            RemoteSessionError?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the event which is triggered when a signal is sent to the active remote session.
        /// </summary>
        /// <param name="sender">Object which raised the event.</param>
        /// <param name="eventArgs">Event data.</param>
        private void RemoteSessionSignalEventHandler(object sender, Session.SignalEventArgs eventArgs)
        {
            // Signals that arrive before the queue exists are dropped, because of the
            // null-conditional call. The returned task is not awaited, so the rethrow below
            // surfaces only through the queue's own handling.
            _signalsCommunicationQueue?.RunTaskAsync(
            () =>
            {
                try
                {
                    ProcessSignal(MessageType.Parse(eventArgs.Type), eventArgs.Data);
                }
                catch (Exception exception)
                {
                    _logger.Error("Caught exception while attempting to process signal.", exception);
                    throw;
                }
            });
        }
        private void RemoteSession_ReconnectionStart(object sender, EventArgs e)
        {
            lock (_isReconnectingLock)
            {
                RemoteProgrammingHelper.LogInfo("Reconnect to Vonage started.", nameof(RemoteSession_ReconnectionStart));
                // IsReconnecting's setter is private and takes no lock itself, so it is called
                // while this lock is held to keep its check-then-set atomic.
                IsReconnecting = true;
            }
        }

        private void RemoteSession_ReconnectionSuccess(object sender, EventArgs e)
        {
            lock (_isReconnectingLock)
            {
                RemoteProgrammingHelper.LogInfo("Reconnect to Vonage successful.", nameof(RemoteSession_ReconnectionSuccess));
                IsReconnecting = false;
            }
        }

        /// <summary>
        /// Subscribes to the fitting events.
        /// </summary>
        private void SubscribeToRemoteFittingEvents()
        {
            _fittingMessageHandler.RemoteEndFittingReceived += FittingMessageHandlerRemoteEndFittingReceivedEventHandler;
        }

        /// <summary>
        /// Unsubscribes from the fitting events.
        /// </summary>
        private void UnsubscribeFromRemoteFittingEvents()
        {
            _fittingMessageHandler.RemoteEndFittingReceived -= FittingMessageHandlerRemoteEndFittingReceivedEventHandler;
        }

        /// <summary>
        /// Handles the event which is triggered when remote end fitting message is receiveds.
        /// </summary>
        /// <param name="sender">Object which raised the event.</param>
        /// <param name="eventArgs">Event data.</param>
        private void FittingMessageHandlerRemoteEndFittingReceivedEventHandler(object sender, EventArgs eventArgs)
        {
            EndRemoteSessionRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Processes the received signal.
        /// </summary>
        /// <param name="messageType">Type of the message.</param>
        /// <param name="data">The data.</param>
        private void ProcessSignal(IMessageType messageType, string data)
        {
            RemoteProgrammingHelper.LogInfo($"Processing Vonage signal. {messageType} with {data}.",
                nameof(ProcessSignal));

            // Signals whose parent type is not listed below are logged and otherwise ignored.
            switch (messageType.ParentType)
            {
                case ParentType.RemoteDevice:
                case ParentType.OpenTryb:
                case ParentType.HeartBeat:
                case ParentType.PairReceiver:
                case ParentType.BluetoothListBuilding:
                // The remote programmer's BLE events and replies, which its connection waits for.
                case ParentType.BleEvent:
                case ParentType.BleResponse:
                    try { _remoteProgrammingSession.OnMessageReceived(messageType, data); }
                    catch (Exception exception)
                    {
                        RemoteProgrammingHelper.LogError($"{messageType} message cannot be handled.",
                            exception, nameof(ProcessSignal));
                        // A handler failure is reported as a session error but does not end the
                        // session, so later signals are still processed.
                        RemoteSessionError?.Invoke(this, EventArgs.Empty);
                        break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Initializes the remote device connection if required.
        /// </summary>
        private void InitializeRemoteDeviceConnectionIfRequired()
        {
            // Once device information exists, the connection is not opened again when another
            // remote client connects.
            if (RemoteDeviceConnectionManager.RemoteDevicesInformation != null)
            {
                return;
            }

            // This runs without being awaited so the event handler returns at once; failures
            // inside the task are not observed here.
            Task.Run(async () =>
            {
                // The queue is created on a background thread, so signals that arrive before it is
                // assigned are dropped by the null checks elsewhere.
                _signalsCommunicationQueue = new CommunicationQueue(nameof(CloudVonageSessionConnectionManager), _logger);
                _signalsCommunicationQueue.Start();

                await RemoteDeviceConnectionManager.OpenAsync().ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Performs action when a remote session is closed.
        /// </summary>
        private void CloseRemoteDeviceConnection()
        {
            // Unlike the other methods here, this runs even if no remote client ever connected;
            // the queue may be null at this point.
            _remoteProgrammingSession?.OnRemoteSessionClosed();
            _signalsCommunicationQueue?.Dispose();
            _signalsCommunicationQueue = null;
            // The device connection manager is closed but kept, so it can be reopened for the next
            // session.
            RemoteDeviceConnectionManager.Close();
        }

        #endregion
        #region Class Fields

        /// <summary>
        /// The remote programming session.
        /// </summary>
        private readonly RemoteProgrammingSession _remoteProgrammingSession;
        /// <summary>
        /// The fitting event handler
        /// </summary>
        private readonly FittingEventHandler _fittingEventHandler;
        private readonly FittingMessageHandler _fittingMessageHandler;
        /// <summary>
        /// The logger object.
        /// </summary>
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Gets or sets the signals communication queue.
        /// </summary>
        private CommunicationQueue _signalsCommunicationQueue;
        /// <summary>
        /// For known if the object is destroyed.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Written only through the IsReconnecting setter while _isReconnectingLock is held.
        /// </summary>
        private bool _isReconnecting;
        // Lock that protects _isReconnecting
        private readonly object _isReconnectingLock = new object();

        #endregion
    }
}
