using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using OpenTok;
using ProFit.RemoteProgramming.Data.Interfaces;
using ProFit.RemoteProgramming.Interfaces;
using System;
using System.Threading.Tasks;

namespace ProFit.RemoteProgramming
{
    /// <summary>
    /// Represents a Vonage session.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    /// <seealso cref="ProFit.RemoteProgramming.Interfaces.ICloudVonageSession" />
    public class CloudVonageSession : ICloudVonageSession, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudVonageSession" /> class.
        /// </summary>
        /// <param name="accessKeys">Access keys.</param>
        /// <param name="logger">Provide logging functionality.</param>
        public CloudVonageSession(IRemoteSessionAccessKeys accessKeys, ICategorizedLogger logger)
        {
            // Fails fast on null keys so the session builder below never receives a null key set;
            // the keys are kept because the connection token is only read later in Connect.
            _accessKeys = accessKeys.ThrowIfNull(nameof(accessKeys));

            // The dispatcher is kept in a field as well as passed to the context so that this
            // object can dispose it after the session in Dispose.
            var openTokDispatcher = new ThreadPoolOpenTokDispatcher(logger);
            _openTokDispatcher = openTokDispatcher;

            // The session is built from the API key and session id only; no network traffic
            // happens until Connect supplies the connection token.
            _session = new Session.Builder(new OpenTok.Context(openTokDispatcher), accessKeys.ApiKey, accessKeys.SessionId).Build();

            // Wiring happens in the constructor, so every session event raised from the first
            // Connect onward reaches the handlers below and is relayed to this class's events.
            SubscribeToSessionEvents();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the session.
        /// </summary>
        /// <param name="disposing">Indicates whether or not to dispose the managed members.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here, so the session and dispatcher are released at
            // most once.
            if (_isDisposed)
            {
                return;
            }

            // The flag is set before any teardown, so a throw further down still leaves the object
            // marked as disposed and a retry does nothing.
            _isDisposed = true;

            if (disposing)
            {
                // Handlers are detached while _session is still non-null; moving this below the
                // null assignment would throw a NullReferenceException.
                UnsubscribeFromSessionEvents();

                _accessKeys = null;
                // Any exception from disposing the native session is swallowed so that the
                // dispatcher below is still released and Dispose never throws to the caller.
                try
                {
                    _session.Dispose();
                }
                catch
                {
                    // Ignored for Hotfix 7. Application restart is required to make ProFit operational.
                    // There is a high chance that the crash is thrown by Vonage platform.
                }
                // After this, Connection returns null, but Connect, SendSignal and the other
                // members that dereference _session directly will throw.
                _session = null;
                // The dispatcher is disposed only after the session that used it, so the session
                // cannot post work to a dispatcher that is already gone.
                try
                {
                    _openTokDispatcher.Dispose();
                }
                catch
                {
                    // Ignored for Hotfix 7. Application restart is required to make ProFit operational.
                    // There is a high chance that the crash is thrown by Vonage platform.
                }
            }
        }

        /// <summary>
        /// Session.Connected event represents the event to handle when a session connect is successful.
        /// </summary>
        public event EventHandler Connected;

        /// <summary>
        /// Session.Disconnected event represents the event to handle when a session disconnect is successful.
        /// </summary>
        public event EventHandler Disconnected;

        /// <summary>
        /// Session.Connection event represents the event to handle when a session has a new Connection.
        /// </summary>
        public event EventHandler<Session.ConnectionEventArgs> ConnectionCreated;

        /// <summary>
        /// Session.ConnectionDropped event represents the event to handle when a session has a Connection that has dropped.
        /// </summary>
        public event EventHandler<Session.ConnectionEventArgs> ConnectionDropped;

        /// <summary>
        /// Session.Signal event represents the event to handle when a signal is sent to a session.
        /// </summary>
        public event EventHandler<Session.SignalEventArgs> Signal;

        /// <summary>
        /// Session.Error event represents the event to handle when a session error is received.
        /// </summary>
        public event EventHandler<Session.ErrorEventArgs> Error;

        /// <summary>
        /// Session.StreamReceived event represents the event to handle when a session receives a new stream.
        /// </summary>
        public event EventHandler<Session.StreamEventArgs> StreamReceived;

        /// <summary>
        /// Session.StreamDropped event represents the event to handle when a session drops a stream.
        /// </summary>
        public event EventHandler<Session.StreamEventArgs> StreamDropped;

        /// <summary>
        /// Session.StreamHasAudioChanged event represents the event to handle when a stream will, or will no longer have audio.
        /// </summary>
        public event EventHandler<Session.StreamEventArgs> StreamHasAudioChanged;

        /// <summary>
        /// Session.StreamHasVideoChanged event represents the event to handle when a stream will, or will no longer have video.
        /// </summary>
        public event EventHandler<Session.StreamEventArgs> StreamHasVideoChanged;

        /// <summary>
        /// Session.ReconnectionStart event represents the event to handle when a session attempts to reconnect to Vonage after
        /// having been existing a connected state.  This may happen due to adverse affects such as network problems, etc.
        /// </summary>
        public event EventHandler ReconnectionStart;

        /// <summary>
        /// Session.ReconnectionSuccess event represents the event to handle when a session successfully reconnects to Vonage after having
        /// been existing a connected state.  This may happen due to adverse affects such as network problems, etc.  This successful
        /// reconnection will happen only if the ReconnectionStart event (i.e. We were disconnected) has occurred.  The only means of exiting
        /// that state is to either, end the session, or successfully reconnect to Vonage.
        /// </summary>
        public event EventHandler ReconnectionSuccess;

        /// <summary>
        /// Session connection object.
        /// </summary>
        public OpenTok.Connection Connection => _session?.Connection;

        /// <summary>
        /// Connects the session.
        /// </summary>
        public void Connect()
        {
            // Requires a prior successful construction and no Dispose; the token is read here,
            // after Dispose has nulled _accessKeys this throws.
            _session.Connect(_accessKeys.ConnectionToken);
        }

        /// <summary>
        /// Disconnects the session.
        /// </summary>
        public async Task DisconnectAsync()
        {
            // Session may be disconnected if the Freshit or Rexist app is closed unexpectedly.
            if (_session.Connection == null)
            {
                // With no local connection there is nothing to disconnect, and waiting for a
                // Disconnected event that never arrives would hang forever.
                return;
            }

            // Completed by the Disconnected event, turning the callback-based disconnect into an
            // awaitable task. The task has no timeout, so the await lasts until the session
            // reports the disconnect.
            var disconnectCompletionSource = new TaskCompletionSource<bool>();

            try
            {
                // The handler is attached before Disconnect is called so that a Disconnected event
                // raised immediately during the call is not missed.
                Disconnected += OnVonageDisconnected;

                _session.Disconnect();

                // ConfigureAwait(false) lets the continuation run on any thread, because the event
                // is raised on the dispatcher's thread pool rather than the caller's context.
                await disconnectCompletionSource.Task.ConfigureAwait(false);
            }
            finally
            {
                // Detached in finally so a later Disconnected event cannot call SetResult on an
                // already completed source, which would throw InvalidOperationException.
                Disconnected -= OnVonageDisconnected;
            }

            // Local function to get notified when the Vonage is disconnected.
            void OnVonageDisconnected(object sender, EventArgs e) => disconnectCompletionSource.SetResult(true);
        }

        /// <summary>
        /// Sends a signal to a specific session connection.
        /// NOTE: The parameters cannot be pascal cased because they are part of Vonage signal scheme. ex) { "type": "hex", "data": "gettotals"}
        /// </summary>
        /// <param name="type">The type of the signal.</param>
        /// <param name="data">Signal data.</param>
        public void SendSignal(string type, string data, OpenTok.Connection connection = null)
        {
            // The signal type and payload are written to the log in full on every send.
            RemoteProgrammingHelper.LogInfo($"Sending Vonage signal: {type} : {data}", nameof(SendSignal));

            try
            {
                // The target is the given connection, or when none is given, the last connection
                // recorded by ConnectionCreated. Before any remote client joins, that is null.
                _session.SendSignal(type, data, connection ?? _activeClientConnection);
            }
            catch (Exception ex)
            {
                // Send failures are logged and swallowed, so callers are never told that a signal
                // was not delivered.
                RemoteProgrammingHelper.LogError($"Failed to send signal.", ex, nameof(SendSignal));
            }
        }

        /// <summary>
        /// Publishes the specified publisher to the session.
        /// </summary>
        /// <param name="publisher">Publisher to be published on the session.</param>
        public void Publish(Publisher publisher)
        {
            try
            {
                _session.Publish(publisher);
            }
            catch (Exception ex)
            {
                // Publish failures of any type are logged and swallowed, so the caller gets no
                // exception.
                RemoteProgrammingHelper.LogError("Failed to publish audiologist A/V to the session.", ex, nameof(Publish));
            }
        }

        /// <summary>
        /// Unpublish the specified publisher from the session.
        /// </summary>
        /// <param name="publisher">Publisher to be unpublished from the session.</param>
        public void Unpublish(Publisher publisher)
        {
            try
            {
                _session.Unpublish(publisher);
            }
            catch (OpenTokException ex)
            {
                // Only OpenTokException is caught here; other exception types from Unpublish still
                // reach the caller.
                RemoteProgrammingHelper.LogError("Failed to unpublish audiologist A/V to the session.", ex, nameof(Unpublish));
            }
        }

        /// <summary>
        /// Subscribes to the specific subscriber from the session.
        /// </summary>
        /// <param name="subscriber">Subscriber to the session.</param>
        public void Subscribe(Subscriber subscriber)
        {
            // Unlike Publish, exceptions from the session propagate to the caller.
            _session.Subscribe(subscriber);
        }

        /// <summary>
        /// Unsubscribes specific subscriber from the session.
        /// </summary>
        /// <param name="subscriber">Subscriber to be unsubscribed from the session.</param>
        public void Unsubscribe(Subscriber subscriber)
        {
            _session.Unsubscribe(subscriber);
        }

        /// <summary>
        /// Subscribes to the vonage session events.
        /// </summary>
        private void SubscribeToSessionEvents()
        {
            // Each += here has a matching -= in UnsubscribeFromSessionEvents; an event added here
            // without its removal keeps this object reachable from the native session.
            _session.Connected += SessionConnectedEventHandler;

            _session.Disconnected += SessionDisconnectedEventHandler;

            _session.ConnectionCreated += SessionConnectionCreatedEventHandler;

            _session.ConnectionDropped += SessionConnectionDroppedEventHandler;

            _session.StreamReceived += SessionStreamReceivedEventHandler;

            _session.StreamDropped += SessionStreamDroppedEventHandler;

            _session.Error += SessionErrorEventHandler;

            _session.Signal += SessionSignalEventHandler;

            _session.StreamHasCaptionsChanged += SessionStreamHasCaptionsChangedEventHandler;

            _session.StreamHasAudioChanged += SessionStreamHasAudioChangedEventHandler;

            _session.StreamHasVideoChanged += SessionStreamHasVideoChangedEventHandler;

            _session.StreamDimensionsChanged += SessionStreamDimensionsChangedEventHandler;

            _session.ReconnectionStart += SessionReconnectionStartEventHandler;

            _session.ReconnectionSuccess += SessionReconnectionSuccessEventHandler;

            _session.ArchiveStarted += SessionArchiveStartedEventHandler;

            _session.ArchiveStopped += SessionArchiveStoppedEventHandler;

            _session.MuteForced += SessionMuteForcedEventHandler;
        }

        /// <summary>
        /// Unsubscribes from the vonage session events.
        /// </summary>
        private void UnsubscribeFromSessionEvents()
        {
            // Must mirror SubscribeToSessionEvents one for one, using the same method groups, so
            // that every handler is actually removed.
            _session.Connected -= SessionConnectedEventHandler;

            _session.Disconnected -= SessionDisconnectedEventHandler;

            _session.ConnectionCreated -= SessionConnectionCreatedEventHandler;

            _session.ConnectionDropped -= SessionConnectionDroppedEventHandler;

            _session.StreamReceived -= SessionStreamReceivedEventHandler;

            _session.StreamDropped -= SessionStreamDroppedEventHandler;

            _session.Error -= SessionErrorEventHandler;

            _session.Signal -= SessionSignalEventHandler;

            _session.StreamHasCaptionsChanged -= SessionStreamHasCaptionsChangedEventHandler;

            _session.StreamHasAudioChanged -= SessionStreamHasAudioChangedEventHandler;

            _session.StreamHasVideoChanged -= SessionStreamHasVideoChangedEventHandler;

            _session.StreamDimensionsChanged -= SessionStreamDimensionsChangedEventHandler;

            _session.ReconnectionStart -= SessionReconnectionStartEventHandler;

            _session.ReconnectionSuccess -= SessionReconnectionSuccessEventHandler;

            _session.ArchiveStarted -= SessionArchiveStartedEventHandler;

            _session.ArchiveStopped -= SessionArchiveStoppedEventHandler; 

            _session.MuteForced -= SessionMuteForcedEventHandler;
        }

        /// <summary>
        /// Called when the session is connected.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="eventArgs">Event data.</param>
        private void SessionConnectedEventHandler(object sender, EventArgs eventArgs)
        {
            RemoteProgrammingHelper.LogInfo($"{nameof(Connected)}: EventArgs={RemoteProgrammingHelper.ToLogString(eventArgs)}", nameof(SessionConnectedEventHandler));

            // The event is raised on the dispatcher's thread, so subscribers must marshal any UI
            // work themselves.
            Connected?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Called when a client of the session disconnects.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="eventArgs">Event data.</param>
        private void SessionDisconnectedEventHandler(object sender, EventArgs eventArgs)
        {
            RemoteProgrammingHelper.LogInfo($"{nameof(Disconnected)}: EventArgs={RemoteProgrammingHelper.ToLogString(eventArgs)}.", nameof(SessionDisconnectedEventHandler));

            // DisconnectAsync depends on this relay to complete its awaited task, so Disconnected
            // must keep being forwarded here.
            Disconnected?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Called when a new connection is made to the session.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="eventArgs">Event data.</param>
        private void SessionConnectionCreatedEventHandler(object sender, Session.ConnectionEventArgs eventArgs)
        {
            RemoteProgrammingHelper.LogInfo($"{nameof(ConnectionCreated)}: EventArgs={RemoteProgrammingHelper.ToLogString(eventArgs)}", nameof(SessionConnectionCreatedEventHandler));
            // Subscribers run before the new connection is recorded, so during this invocation
            // SendSignal still targets the previous connection.
            ConnectionCreated?.Invoke(this, eventArgs);
            // Each newly created connection replaces the previous target, so only the most recent
            // remote client receives signals.
            _activeClientConnection = eventArgs.Connection;
        }

        /// <summary>
        /// Called when a connection is dropped in the session.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="eventArgs">Event data.</param>
        private void SessionConnectionDroppedEventHandler(object sender, Session.ConnectionEventArgs eventArgs)
        {
            RemoteProgrammingHelper.LogInfo($"{nameof(ConnectionDropped)}: EventArgs={RemoteProgrammingHelper.ToLogString(eventArgs)}", nameof(SessionConnectionDroppedEventHandler));

            // Drops of connections other than the last one created are only logged, not forwarded.
            // Equals is called on the event's connection, so that connection must not be null.
            if (eventArgs.Connection.Equals(_activeClientConnection))
            {
                RemoteProgrammingHelper.LogInfo($"{nameof(ConnectionDropped)}: active connection dropped.", nameof(SessionConnectionDroppedEventHandler));

                ConnectionDropped?.Invoke(this, eventArgs);
            }
        }

        /// <summary>
        /// Called when a client receives a stream.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="eventArgs">Event data.</param>
        private void SessionStreamReceivedEventHandler(object sender, Session.StreamEventArgs eventArgs)
        {
            RemoteProgrammingHelper.LogInfo($"{nameof(StreamReceived)}: EventArgs={RemoteProgrammingHelper.ToLogString(eventArgs)}", nameof(SessionStreamReceivedEventHandler));

            // Stream.Id is read after subscribers have run, so the active stream id is updated
            // only once they return.
            StreamReceived?.Invoke(this, eventArgs);

            // Only the newest stream is tracked, so a drop of any earlier stream is not forwarded.
            _activeStreamId = eventArgs.Stream.Id;
        }

        /// <summary>
        /// Called when a stream goes away.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="eventArgs">Event data.</param>
        private void SessionStreamDroppedEventHandler(object sender, Session.StreamEventArgs eventArgs)
        {
            // Before any stream has been received, the tracked id is an empty string and never
            // matches a real stream id.
            var isActiveStream = eventArgs.Stream.Id == _activeStreamId;
            RemoteProgrammingHelper.LogInfo($"{nameof(StreamDropped)}: EventArgs={RemoteProgrammingHelper.ToLogString(eventArgs)} | IsActiveStream={isActiveStream}", nameof(SessionStreamDroppedEventHandler));

            if (isActiveStream)
            {
                StreamDropped?.Invoke(this, eventArgs);
            }
        }

        /// <summary>
        /// Called when an error occurs when session is in use.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="eventArgs">Event data.</param>
        private void SessionErrorEventHandler(object sender, Session.ErrorEventArgs eventArgs)
        {
            RemoteProgrammingHelper.LogInfo($"{nameof(Error)}: EventArgs={RemoteProgrammingHelper.ToLogString(eventArgs)}", nameof(SessionErrorEventHandler));

            Error?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Called when a signal is sent from a remote connection.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="eventArgs">Event data.</param>
        private void SessionSignalEventHandler(object sender, Session.SignalEventArgs eventArgs)
        {
            // In spite of its name, this flag is true for any signal whose sender is not this
            // local connection; it filters out echoes of this side's own signals and signals with
            // no sender.
            var isActiveConnection = eventArgs.Connection != null && eventArgs.Connection.Id != Connection?.Id;
            RemoteProgrammingHelper.LogInfo($"{nameof(Signal)}: EventArgs={RemoteProgrammingHelper.ToLogString(eventArgs)} | IsActiveConnection={isActiveConnection}", nameof(SessionSignalEventHandler));

            if (isActiveConnection)
            {
                Signal?.Invoke(this, eventArgs);
            }
        }

        /// <summary>
        /// Called when the captions state for a stream has changed and captions has become enabled or disabled.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="eventArgs">Event data.</param>
        private void SessionStreamHasCaptionsChangedEventHandler(object sender, Session.StreamEventArgs eventArgs)
        {
            // Captions, dimension, archive and mute events are only logged; this class exposes no
            // event for them.
            RemoteProgrammingHelper.LogInfo($"StreamHasCaptionsChanged: EventArgs={RemoteProgrammingHelper.ToLogString(eventArgs)}", nameof(SessionStreamHasCaptionsChangedEventHandler));
        }

        /// <summary>
        /// Called when the audio state for a stream has changed and audio has become enabled or disabled.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="eventArgs">Event data.</param>
        private void SessionStreamHasAudioChangedEventHandler(object sender, Session.StreamEventArgs eventArgs)
        {
            RemoteProgrammingHelper.LogInfo($"{nameof(StreamHasAudioChanged)}: EventArgs={RemoteProgrammingHelper.ToLogString(eventArgs)}", nameof(SessionStreamHasAudioChangedEventHandler));

            StreamHasAudioChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Called when the video state for a stream has changed and video has become enabled or disabled.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="eventArgs">Event data.</param>
        private void SessionStreamHasVideoChangedEventHandler(object sender, Session.StreamEventArgs eventArgs)
        {
            RemoteProgrammingHelper.LogInfo($"{nameof(StreamHasVideoChanged)}: EventArgs={RemoteProgrammingHelper.ToLogString(eventArgs)}", nameof(SessionStreamHasVideoChangedEventHandler));

            StreamHasVideoChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Called when the dimensions for a stream has changed.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="eventArgs">Event data.</param>
        private void SessionStreamDimensionsChangedEventHandler(object sender, Session.StreamEventArgs eventArgs)
        {
            RemoteProgrammingHelper.LogInfo($"StreamDimensionsChanged: EventArgs={RemoteProgrammingHelper.ToLogString(eventArgs)}", nameof(SessionStreamDimensionsChangedEventHandler));
        }

        /// <summary>
        /// Called when Vonage attempts to reconnect after having been connected to the Vonage service.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="eventArgs">Event data.</param>
        private void SessionReconnectionStartEventHandler(object sender, EventArgs eventArgs)
        {
            RemoteProgrammingHelper.LogInfo($"{nameof(ReconnectionStart)}: EventArgs={RemoteProgrammingHelper.ToLogString(eventArgs)}", nameof(SessionReconnectionStartEventHandler));

            // Forwarded so the connection manager can move its IsReconnecting state to true.
            ReconnectionStart?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Called when Vonage has successfully reconnected after having been disconnected from the Vonage service.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="eventArgs">Event data.</param>
        private void SessionReconnectionSuccessEventHandler(object sender, EventArgs eventArgs)
        {
            RemoteProgrammingHelper.LogInfo($"{nameof(ReconnectionSuccess)}: EventArgs={RemoteProgrammingHelper.ToLogString(eventArgs)}", nameof(SessionReconnectionSuccessEventHandler));

            // Forwarded so the connection manager can clear its IsReconnecting state.
            ReconnectionSuccess?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Called when an archive recording of a session (including any streams published into that session) has started.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="eventArgs">Event data.</param>
        private void SessionArchiveStartedEventHandler(object sender, Session.ArchiveStartedEventArgs eventArgs)
        {
            RemoteProgrammingHelper.LogInfo($"ArchiveStarted: EventArgs={RemoteProgrammingHelper.ToLogString(eventArgs)}", nameof(SessionArchiveStartedEventHandler));
        }

        /// <summary>
        /// Called when an archive recording of a session (including any streams published into that session) has stopped.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="eventArgs">Event data.</param>
        private void SessionArchiveStoppedEventHandler(object sender, Session.ArchiveStoppedEventArgs eventArgs)
        {
            RemoteProgrammingHelper.LogInfo($"ArchiveStopped: EventArgs={RemoteProgrammingHelper.ToLogString(eventArgs)}", nameof(SessionArchiveStoppedEventHandler));
        }

        /// <summary>
        /// Called when a mute has been forced.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="eventArgs">Event data.</param>
        private void SessionMuteForcedEventHandler(object sender, Session.MuteForcedEventArgs eventArgs)
        {
            RemoteProgrammingHelper.LogInfo($"MuteForced: EventArgs={RemoteProgrammingHelper.ToLogString(eventArgs)}", nameof(SessionMuteForcedEventHandler));
        }

        /// <summary>
        /// The dispatcher used by the Vonage context.
        /// </summary>
        private readonly IDisposable _openTokDispatcher;

        /// <summary>
        /// The access keys of the session.
        /// </summary>
        private IRemoteSessionAccessKeys _accessKeys;

        /// <summary>
        /// Indicates whether the object is disposed.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// The Vonage session.
        /// </summary>
        private Session _session;

        /// <summary>
        /// The connection of the active remote client.
        /// </summary>
        private OpenTok.Connection _activeClientConnection;

        /// <summary>
        /// The identifier of the active stream.
        /// </summary>
        private string _activeStreamId = string.Empty;
    }
}
