using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.RemoteProgramming;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.RemoteProgramming
{
    /// <summary>
    /// Remote Programming Session class
    /// </summary>
    /// <remarks>This is a simple wrapper so that components can get a reference to the signaling connection in order to send messages</remarks>
    internal class RemoteProgrammingSession : IRemoteProgrammingSession
    {
        private readonly ICloudRemoteSessionConnectionManagerInternal _cloudRemoteSessionConnectionManager;

        /// <summary>
        /// Remote Programming Session that takes a cloud remote session connection manager
        /// </summary>
        /// <param name="cloudRemoteSessionConnectionManager">Cloud Remote Session Connection Manager</param>
        internal RemoteProgrammingSession(ICloudRemoteSessionConnectionManagerInternal cloudRemoteSessionConnectionManager)
        {
            _cloudRemoteSessionConnectionManager = cloudRemoteSessionConnectionManager.ThrowIfNull(nameof(cloudRemoteSessionConnectionManager));
        }

        /// <inheritdoc />
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <inheritdoc />
        public event EventHandler SessionClosed;

        /// <inheritdoc />
        public Task SendMessageAsync(IMessageType messageType, string messageData)
        {
            // The message type travels as its string form, which is the signal type on the cloud
            // connection.
            return _cloudRemoteSessionConnectionManager.SendSignalAsync(messageType.ToString(), messageData);
        }

        /// <summary>
        /// Delivers a message to the onMessageReceived subscribers
        /// </summary>
        /// <param name="messageType">Message Type</param>
        /// <param name="data">Message Data</param>
        public void OnMessageReceived(IMessageType messageType, string data)
        {
            // Each received message is wrapped with its type and data; with no subscribers it is
            // dropped.
            MessageReceived?.Invoke(this, new MessageReceivedEventArgs(new SerializedMessage(messageType, data)));
        }

        /// <summary>
        /// Delivers a message to the SessionClosed handlers
        /// </summary>
        public void OnRemoteSessionClosed()
        {
            // Raised synchronously on the caller's thread to every subscriber present at that
            // moment.
            SessionClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
