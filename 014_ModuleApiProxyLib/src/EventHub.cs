using log4net;
using Microsoft.AspNet.SignalR.Client;
using SharedLib.Models;
using System;

namespace ModuleApiProxyLib
{
    /// <summary>
    /// Wraps one SignalR hub connection and re-raises each "Broadcast" message as the EventReceived
    /// event; dispose it to release the connection.
    /// </summary>
    internal class EventHub : IDisposable
    {
        private readonly ILog _log = LogManager.GetLogger("EventHub");
        private HubConnection? _hubConnection;

        internal bool InitilizeHub(string url, string hubName)
        {
            bool result = false;

            try
            {
                _hubConnection = new HubConnection(url);
                var _hubProxy = _hubConnection.CreateHubProxy(hubName);

                // A freshly constructed connection has not been started, so this check reads the
                // state before Start is called below; the Error and StateChanged handlers are
                // attached while it still reports Disconnected.
                if (_hubConnection.State == ConnectionState.Disconnected)
                {
                    result = true;
                    _hubConnection.Error += HubConnectionOnError;
                    _hubConnection.StateChanged += HubConnectionOnStateChanged;
                }

                // The handler is registered before Start so that messages arriving right after the
                // connection opens are not dropped.
                _hubProxy.On<NotifyEventArgs>("Broadcast", (data) => OnReceiveEvent(data));
                // Start is not awaited; this method returns before the connection is established
                // and its result does not show whether it succeeded.
                _hubConnection.Start();
            }
            catch (Exception ex)
            {
                // Construction and setup failures are logged and swallowed, so the caller sees
                // only a false return.
                _log.Error(nameof(EventHub) + "." + nameof(InitilizeHub), ex);
            }

            return result;
        }

        internal void UninitializeHub()
        {
            // Does nothing if InitilizeHub was never called; the connection object is kept and
            // disposed later in Dispose.
            _hubConnection?.Stop();
        }

        private void HubConnectionOnStateChanged(StateChange obj)
        {
            _log.DebugFormat(nameof(EventHub) + "." + nameof(HubConnectionOnStateChanged) + ": - New state: {0}", obj.NewState);
        }

        private void HubConnectionOnError(Exception obj)
        {
            _log.ErrorFormat(nameof(EventHub) + "." + nameof(HubConnectionOnError) + ": - Message: {0}", obj.Message);
        }

        private void OnReceiveEvent(NotifyEventArgs args)
        {
            OnEventReceived(args);
        }

        /// <summary>
        /// Raises the <see cref="EventReceived" /> event.
        /// </summary>
        /// <param name="args">The <see cref="NotifyEventArgs"/> instance containing the event data.</param>
        protected virtual void OnEventReceived(NotifyEventArgs args)
        {
            // Runs on the SignalR receive thread; handlers must not assume the caller's thread.
            EventReceived?.Invoke(this, args);
        }

        /// <summary>
        /// Occurs when a <see cref="NotifyEventArgs"/> is received from the event hub.
        /// </summary>
        public event System.EventHandler<NotifyEventArgs> EventReceived;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A <see cref="bool"/> that indicates whether if managed resources shall be disposed or not
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Only managed resources are held, so nothing is released when called with false.
            if(disposing)
            {
                _hubConnection?.Dispose();
            }
        }
    }
}
