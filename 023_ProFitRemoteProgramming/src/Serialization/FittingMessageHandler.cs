/*
 * Sends typed fitting messages over a remote programming session and turns incoming session
 * messages into a response signal and an event. Outgoing messages pass through the serializer and
 * then the session. A request that expects a reply sends its message, then waits on an auto-reset
 * event until the receive handler stores a RequestEndFitting message in _lastResponseReceived and
 * sets the event. The same receive path raises RemoteEndFittingReceived. The constructor
 * subscribes to the session, and only Dispose removes that subscription.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.RemoteProgramming;
using Nito.AsyncEx;
using ProFit.RemoteProgramming.Interfaces;
using ProFit.RemoteProgramming.Serialization.Messages.Factories;
using System;
using System.Threading.Tasks;

namespace ProFit.RemoteProgramming.Serialization
{
    public class FittingMessageHandler : IFittingMessageHandler
    {
        private readonly ICategorizedLogger _logger;
        private readonly IMessageSerializer _messageSerializer;
        private readonly IRemoteProgrammingSession _remoteProgrammingSession;
        private readonly IBasicFittingMessageFactory _fittingMessageFactory;

        /// <summary>
        /// There are two separate locks because the response path holds this one and then calls
        /// SendMessageWithoutResponseAsync, which takes the other. With a single non-reentrant
        /// AsyncLock for both, that inner call would wait on itself forever.
        /// </summary>
        private readonly AsyncLock _communicationResponseLock = new AsyncLock();
        private readonly AsyncLock _communicationNoResponseLock = new AsyncLock();
        /// <summary>
        /// The response lock ensures at most one waiter at a time. If a RequestEndFitting arrives
        /// while nobody waits, the event stays set, so the next caller's wait completes at once and
        /// reads that stored message.
        /// </summary>
        private readonly AsyncAutoResetEvent _responseAutoResetEvent = new AsyncAutoResetEvent();

        /// <summary>
        /// The receive handler writes this before setting the event, and the waiter reads it after
        /// the wait, so the waiter sees the message that released it.
        /// </summary>
        private ISerializedMessage _lastResponseReceived;

        private bool _isDisposed;

        public event EventHandler RemoteEndFittingReceived;

        public FittingMessageHandler(
            ICategorizedLogger logger,
            IRemoteProgrammingSession remoteProgrammingSession,
            IMessageSerializer messageSerializer = null)
        {
            _logger = logger.ThrowIfNull(nameof(logger));
            _remoteProgrammingSession = remoteProgrammingSession.ThrowIfNull(nameof(remoteProgrammingSession));
            // Without an injected serializer, the default one knows the classes listed by the
            // shared FittingMessageTypeFactory: FittingMessageBase and MessageWithNewMemoryName.
            _messageSerializer = messageSerializer ?? new MessageSerializer(_logger, FittingMessageTypeFactory.Common.SupportedMessageClassTypes);
            _fittingMessageFactory = new BasicFittingMessageFactory();

            SubscribeToSessionEvents();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call does nothing. With disposing false, only the flag is set and the session
        /// subscription stays.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    UnsubscribeFromSessionEvents();
                }

                _isDisposed = true;
            }
        }

        public async Task SendMessageWithoutResponseAsync(ITypedMessage messageToSend)
        {
            using (await _communicationNoResponseLock.LockAsync().ConfigureAwait(false))
            {
                _logger.Debug(FormattableString.Invariant($"Sending message type {messageToSend.MessageType} to remote."));

                var serializedSendMessage = await _messageSerializer.SerializeAsync(messageToSend).ConfigureAwait(false);

                await _remoteProgrammingSession.SendMessageAsync(serializedSendMessage.MessageType, serializedSendMessage.Data).ConfigureAwait(false);
            }
        }

        public async Task<T> SendMessageAndWaitForResponseAsync<T>(TimeSpan timeout, ITypedMessage messageToSend) where T : ITypedMessage
        {
            // The lock is held across send, wait and read, so a second request cannot consume this
            // request's reply or overwrite _lastResponseReceived before it is read.
            using (await _communicationResponseLock.LockAsync().ConfigureAwait(false))
            {
                await SendMessageWithoutResponseAsync(messageToSend).ConfigureAwait(false);

                _logger.Debug("Waiting for response message from remote.");

                // Only a RequestEndFitting message sets this event, so whatever T is, the reply
                // deserialized below is that message.
                await _responseAutoResetEvent.WaitAsync().WithTimeout(timeout).ConfigureAwait(false);

                try
                {
                    var typedResponse = await _messageSerializer.DeserializeAsync<T>(_lastResponseReceived).ConfigureAwait(false);
                    if (typedResponse == null)
                    {
                        throw new InvalidOperationException(FormattableString.Invariant(
                            $"Could not deserialize response message type {_lastResponseReceived} to {typeof(T)}"));
                    }

                    return typedResponse;
                }
                catch (Exception e)
                {
                    // This also catches the null-result exception thrown just above, so callers
                    // get this outer InvalidOperationException with the original exception as its
                    // inner exception.
                    throw new InvalidOperationException(
                        FormattableString.Invariant($"Exception caught while attempting to deserialize response message."),
                        e);
                }
            }
        }

        public async Task SendEndFittingMessageAsync()
        {
            var messageType = FittingMessageTypeFactory.Common.GetMessageType(
                ParentType.Child,
                MessageSide.Incoming,
                FittingEventType.EndFitting);

            var messageToSend = _fittingMessageFactory.CreateBasicFittingMessageWithNoCustomData(messageType);

            await SendMessageWithoutResponseAsync(messageToSend).ConfigureAwait(false);
        }

        private void SubscribeToSessionEvents()
        {
            _remoteProgrammingSession.MessageReceived += RemoteProgrammingSessionMessageReceivedEventHandler;
        }

        private void UnsubscribeFromSessionEvents()
        {
            _remoteProgrammingSession.MessageReceived -= RemoteProgrammingSessionMessageReceivedEventHandler;
        }

        private void RemoteProgrammingSessionMessageReceivedEventHandler(object sender, MessageReceivedEventArgs eventArgs)
        {
            _logger.Debug(FormattableString.Invariant($"Message of type {eventArgs.Message.MessageType} received from remote."));

            // Messages with any other parent type are dropped without logging.
            switch (eventArgs.Message.MessageType.ParentType)
            {
                case ParentType.Client:
                case ParentType.Child:
                    HandleFittingEventAsync(eventArgs.Message);
                    break;
            }
        }

        private void HandleFittingEventAsync(ISerializedMessage message)
        {
            // The child type string is the enum name written by FittingMessageTypeFactory, e.g.
            // "RequestEndFitting". PatientEventType is tried first. A name that only
            // FittingEventType defines, such as EndFitting, is only logged.
            if (Enum.TryParse(message.MessageType.ChildType, out PatientEventType patientEvent))
            {
                switch (patientEvent)
                {
                    case PatientEventType.RequestEndFitting:
                        _lastResponseReceived = message;
                        _responseAutoResetEvent.Set();

                        OnRemoteEndFittingReceived();
                        break;
                    default:
                        _logger.Error(FormattableString.Invariant($"Unhandled {nameof(PatientEventType)} {patientEvent}"));
                        break;
                }
            }
            else if (Enum.TryParse(message.MessageType.ChildType, out FittingEventType fittingEvent))
            {
                _logger.Error(FormattableString.Invariant($"Unhandled {nameof(FittingEventType)} {fittingEvent}"));
            }
            else
            {
                _logger.Error(FormattableString.Invariant($"Unhandled fitting message of type {message.MessageType}"));
            }
        }

        private void OnRemoteEndFittingReceived()
        {
            RemoteEndFittingReceived?.Invoke(this, EventArgs.Empty);
        }
    }
}
