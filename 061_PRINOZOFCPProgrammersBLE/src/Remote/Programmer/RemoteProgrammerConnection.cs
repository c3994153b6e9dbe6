/*
 * Links the programmer framework to a remote programmer reached through an
 * IRemoteProgrammingSession. It turns BLE request/response traffic into awaited results and
 * unsolicited BLE events into .NET events. Open stores the session, creates two queued publishers
 * and subscribes to the session's events. Incoming messages are routed by parent type. Events
 * raise CharacteristicChanged or go through a separate status queue that raises DeviceConnected or
 * DeviceDisconnected. Responses to awaited requests are stored in one slot and signalled through
 * an async auto-reset event. Senders take a lock, send, wait for that signal and deserialize the
 * stored response. Discovery and sending throw until Open has been called.
 */
#nullable enable

#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.BLE.Remote.Device;
using PRINOZO.FCP.Programmers.BLE.Remote.Messages;
using PRINOZO.FCP.Programmers.BLE.Remote.Messages.Factories;
using PRINOZO.FCP.Programmers.BLE.Remote.Programmer.Commands;
using PRINOZO.FCP.Programmers.RemoteProgramming;
using Nito.AsyncEx;

#endregion

namespace PRINOZO.FCP.Programmers.BLE.Remote.Programmer
{
    /// <summary>
    /// The connection also acts as its own message handler. The commands it builds receive this
    /// instance and send every request through it.
    /// </summary>
    public class RemoteProgrammerConnection : ProgrammerConnection, IRemoteProgrammerMessageHandler, IRemoteProgrammerConnection
    {
        #region Constructor

        /// <summary>
        /// Only the logger is required, and each other collaborator falls back to a default built
        /// here. The connection-status queue is created once and lives until Dispose. The two
        /// message queues exist only between Open and Close.
        /// </summary>
        public RemoteProgrammerConnection(ICategorizedLogger logger,
            IMessageSerializer? messageSerializer = default,
            IRemoteProgrammerCommandFactory? commandFactory = default,
            IRemoteProgrammableDeviceFactory? remoteProgrammableDeviceFactory = default)
        {
            _logger                        = logger.ThrowIfNull(nameof(logger));
            _remoteProgrammerCommandFactory = commandFactory ?? new RemoteProgrammerCommandFactory(logger);
            _remoteProgrammableDeviceFactory = remoteProgrammableDeviceFactory ?? new RemoteProgrammableDeviceFactory();
            _messageSerializer = messageSerializer ?? new MessageSerializer(_logger, BleMessageTypeFactory.Common.SupportedMessageClassTypes);

            // Channel to handle connected/disconnected events sent from remote programmer.
            _connectionStatusChangedEventPublisher
                = new AsyncQueuedPublication<ConnectionStatusChangedMessage>(
                    HandleBleConnectionStatusEvent, _logger);

            // This runs last, after every field has been assigned, because CreateCommandSet reads
            // the command factory and the serializer.
            ReinitializeCommandSet();
        }

        #endregion

        #region Building/Rebuilding of the Remote Programmer Connection

        /// <inheritdoc />
        protected override DependencyResolvingContainer CreateCommandSet()
        {
            // The commands are given this connection as their message handler, so their requests
            // go through SendMessageAndWaitForResponseAsync below.
            var remoteProgrammerCommands = _remoteProgrammerCommandFactory.GetSupportedCommands(this);

            // Throws an exception if this fails.
            DependencyResolver.Resolve(remoteProgrammerCommands);

            // The serializer is added as an extra dependency alongside the commands, so components
            // in the container can have it resolved.
            var remoteProgrammerContainer = new DependencyResolvingContainer(
                remoteProgrammerCommands,
                GetAdditionalDependencies(),
                logger: _logger);

            return remoteProgrammerContainer;
        }

        private IList<object> GetAdditionalDependencies()
            => new List<object>() { _messageSerializer };

        #endregion

        #region Event Management Methods

        /// <summary>
        /// This runs from the connection-status queue, not from the session's receive handler. A
        /// disconnect is always reported as RemoteUserTerminatedConnection, because the status
        /// message carries only the side and a connected flag.
        /// </summary>
        private void HandleBleConnectionStatusEvent(ConnectionStatusChangedMessage args)
        {
            if (args.IsConnected)
                DeviceConnected?.Invoke(this, new DeviceConnectedEventArgs(args.Side));
            else
                DeviceDisconnected?.Invoke(
                    this,
                    new DeviceDisconnectedEventArgs(args.Side,
                                                    Connection.BluetoothErrorCode.RemoteUserTerminatedConnection));
        }

        #endregion
        #region IRemoteProgrammerConnection Members

        #region Events

        /// <inheritdoc />
        public event EventHandler<DeviceConnectedEventArgs>? DeviceConnected;

        /// <inheritdoc />
        public event EventHandler<DeviceDisconnectedEventArgs>? DeviceDisconnected;

        /// <inheritdoc />
        public event EventHandler<DeviceCharacteristicChangedEventArgs>? CharacteristicChanged;

        /// <inheritdoc />
        public event EventHandler? ProgrammerDisconnecting;

        #endregion
        #region Properties

        /// <inheritdoc />
        public bool IsOpen
        {
            get
            {
                // Reads and writes of the flag go through _openStatusLock. Open and Close already
                // hold that lock when they set IsOpen; C# locks are re-entrant, so the nested lock
                // in the setter does not block.
                lock (_openStatusLock)
                {
                    return _isOpen;
                }
            }

            private set
            {
                lock (_openStatusLock)
                {
                    _isOpen = value;
                }
            }
        }

        #endregion
        #region Methods
        #region Overrides of ProgrammerConnection

        /// <inheritdoc />
        override public async Task<IProgrammableDevice?> DiscoverDeviceAsync(
            DeviceAddress            deviceAddress,
            IDeviceDiscoverySettings? deviceDiscoverySettings = default,
            CancellationToken        cancellationToken       = default)
        {
            // Finding one device runs the full discovery and picks the device whose address
            // matches. It returns null when no device matches.
            ThrowIfConnectionIsClosed();
            return (await DiscoverDevicesAsync(deviceDiscoverySettings, cancellationToken: cancellationToken)
                .ConfigureAwait(false))
                .FirstOrDefault(d => d.DeviceAddress == deviceAddress);
        }

        /// <inheritdoc />
        override public async Task<ICollection<IProgrammableDevice>> DiscoverDevicesAsync(
            IDeviceDiscoverySettings? deviceDiscoverySettings = default,
            IProgress<IProgrammableDevice>? deviceReporter = default,
            TimeSpan? discoveryDuration  = default,
            CancellationToken          cancellationToken = default)
        {
            ThrowIfConnectionIsClosed();
            List<IProgrammableDevice> programmableDevices = new List<IProgrammableDevice>();

            // Discovery does not scan. It asks the remote programmer once which devices it has
            // connected and wraps each side that is present, so the list holds zero, one or two
            // devices.
            var getConnectedDevicesManager = GetComponent<IGetConnectedDeviceInformationCommand>();
            try
            {
                var connectedDevices = await getConnectedDevicesManager
                    .GetConnectedDeviceInformationAsync().ConfigureAwait(false);
                if (connectedDevices.Left is not null)
                    programmableDevices.Add(_remoteProgrammableDeviceFactory.GetProgrammableDevice(
                                                _logger,
                                                this,
                                                Side.Left,
                                                connectedDevices.Left.MaximumTransmissionUnit,
                                                connectedDevices.Left.Services));

                if (connectedDevices.Right is not null)
                    programmableDevices.Add(_remoteProgrammableDeviceFactory.GetProgrammableDevice(
                                                _logger,
                                                this,
                                                Side.Right,
                                                connectedDevices.Right.MaximumTransmissionUnit,
                                                connectedDevices.Right.Services));
            }
            catch (RemoteBleCommunicationErrorException e)
            {
                // The command raises this error before any device is added. Discovery therefore
                // returns an empty list instead of throwing, while other exceptions still
                // propagate.
                _logger.Debug($"Error discovering devices: {e.Message}");
            }

            return programmableDevices;
        }

        /// <inheritdoc />
        public override bool Ping() => PingAsync().AwaitSynchronously();

        /// <inheritdoc />
        public override Task<bool> PingAsync() => Task.FromResult(IsOpen);

        /// <inheritdoc />
        public override Task StartDiscoveringDevicesAsync(CancellationToken        cancellationToken,
                                                          IProgress<IProgrammableDevice>          deviceReporter,
                                                          IDeviceDiscoverySettings? deviceDiscoverySettings = default) =>
            throw new NotSupportedException();

        /// <inheritdoc />
        public override ProgrammerType ProgrammerType => ProgrammerType.Remote;

        /// <inheritdoc />
        public override string SerialNumber => nameof(RemoteProgrammerConnection);

        #endregion
        #region IRemoteProgrammerConnection Members

        /// <inheritdoc />
        public void Open(IRemoteProgrammingSession remoteProgrammingSession)
        {
            // Only one session can be attached at a time. A second Open before Close throws
            // instead of replacing the current session.
            if (IsOpen)
                throw new InvalidOperationException("Cannot open simultaneous connections to a Remote Programmer.");

            lock (_openStatusLock)
            {
                // The null check happens before subscribing, so a null session leaves the
                // connection closed with nothing subscribed.
                _remoteProgrammingSession = remoteProgrammingSession.ThrowIfNull(nameof(remoteProgrammingSession));
                // Subscribing comes before the flag is set. This way the queues and session
                // handlers are in place before any send can pass ThrowIfConnectionIsClosed.
                SubscribeToEvents();
                IsOpen = true;
            }
        }

        /// <inheritdoc />
        public void Close()
        {
            if (IsOpen)
            {
                lock (_openStatusLock)
                {
                    // ProgrammerDisconnecting is raised while the session and queues are still
                    // attached. Only after that are the handlers removed, the session dropped and
                    // the flag cleared.
                    ProgrammerDisconnecting?.Invoke(this, EventArgs.Empty);
                    UnsubscribeFromEvents();
                    _remoteProgrammingSession = null;
                    IsOpen = false;
                }
            }
        }

        #endregion
        #region IRemoteProgrammerMessageHandler Members

        /// <inheritdoc />
        public async Task SendMessageWithoutResponseAsync(ITypedMessage messageToSend)
        {
            ThrowIfConnectionIsClosed();
            // Sends without waiting for a reply. The lock keeps the serialization and sending of
            // one message from interleaving with another send.
            using var communicationLock = await _communicationNoResponseLock.LockAsync().ConfigureAwait(false);

            var dataToSend = await _messageSerializer.SerializeAsync(messageToSend).ConfigureAwait(false);
            _logger.Debug($"{nameof(RemoteProgrammerConnection)}: Sending message type {messageToSend.MessageType} to remote.");
            await _remoteProgrammingSession!
                .SendMessageAsync(dataToSend.MessageType, dataToSend.Data)
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<T?> SendMessageAndWaitForResponseAsync<T>(TimeSpan timeout, ITypedMessage messageToSend)
            where T : ITypedMessage
        {
            ThrowIfConnectionIsClosed();
            // This lock allows only one request that waits for a reply at a time. That is what
            // lets the single _lastResponseReceived slot and the auto-reset event serve one
            // waiting caller. The inner send below also takes the no-response lock while this one
            // is held.
            using var communicationLock = await _communicationResonseLock.LockAsync().ConfigureAwait(false);

            await SendMessageWithoutResponseAsync(messageToSend).ConfigureAwait(false);

            _logger.Debug(
                $"{nameof(RemoteProgrammerConnection)}: Waiting for response message from remote for sent message type {messageToSend.MessageType}");
            using var waitCancellation = new CancellationTokenSource();
            try
            {
                // The wait ends when HandleBleResponseMessage sets the event.
                await _responseAutoResetEvent.WaitAsync(waitCancellation.Token).WithTimeout(timeout).ConfigureAwait(false);
            }
            catch
            {
                // If the wait throws, the token is cancelled so the still-queued WaitAsync is
                // removed from the event. The original exception is then rethrown.
                waitCancellation.Cancel();
                throw;
            }

            T? response = default;
            try
            {
                // The slot holds whatever response was stored last, and it is deserialized to the
                // type the caller asked for.
                response = await _messageSerializer
                    .DeserializeAsync<T>(_lastResponseReceived!)
                    .ConfigureAwait(false);

                // A null result is thrown inside the try, so the catch below wraps it as the inner
                // exception of a second InvalidOperationException.
                if (response is null)
                    throw new InvalidOperationException(
                        $"{nameof(RemoteProgrammerConnection)}: Could not deserialize response message type {_lastResponseReceived!.MessageType} to {typeof(T)}");
            }
            catch (Exception e)
            {
                // Any deserialization failure reaches the caller as InvalidOperationException,
                // with the original exception kept as its inner exception.
                throw new InvalidOperationException(
                    $"{nameof(RemoteProgrammerConnection)}: Exception caught while attempting to deserialize response message.",
                    e);
            }

            return response;
        }

        #endregion
        #region Private Methods

        private void ThrowIfConnectionIsClosed()
        {
            if (!IsOpen)
                throw new InvalidOperationException(
                    "A connection to the remote programmer must be opened before this operation can be performed.");
        }

        #region Event Handling

        private void SubscribeToEvents()
        {
            // Setup queues for handling when we receive messages from the remote programmer.
            _bleEventPublisher
                = new AsyncQueuedPublication<ISerializedMessage>(
                                                            message => HandleBleEventAsync(message).AwaitSynchronously(),
                                                            _logger);
            _bleResonsePublisher
                = new AsyncQueuedPublication<ISerializedMessage>(
                                                            message => HandleBleResponseMessage(message)
                                                                .AwaitSynchronously(), _logger);

            // The session is subscribed only after both queues exist, because
            // RemoteProgrammingSession_MessageReceived publishes to them as soon as a message
            // arrives.
            _remoteProgrammingSession!.SessionClosed    += RemoteProgrammingSession_SessionClosed;
            _remoteProgrammingSession.MessageReceived += RemoteProgrammingSession_MessageReceived;
        }

        private void UnsubscribeFromEvents()
        {
            // Teardown runs in the reverse order of SubscribeToEvents. The session handlers are
            // removed first, then both queues are disposed and cleared.
            _remoteProgrammingSession!.MessageReceived -= RemoteProgrammingSession_MessageReceived;
            _remoteProgrammingSession.SessionClosed    -= RemoteProgrammingSession_SessionClosed;
            // Tear down queues for handling when we receive messages from the remote programmer.
            ((IDisposable)_bleEventPublisher!).Dispose();
            ((IDisposable)_bleResonsePublisher!).Dispose();
            _bleEventPublisher   = null;
            _bleResonsePublisher = null;
        }

        /// <summary>
        /// When the remote side closes the session, it goes through the same Close path, so
        /// ProgrammerDisconnecting is raised in that case too.
        /// </summary>
        private void RemoteProgrammingSession_SessionClosed(object sender, EventArgs e) => Close();

        private void RemoteProgrammingSession_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            var messageReceived = e.Message;
            _logger.Debug($"Message of type {messageReceived.MessageType} received from remote.");
            try
            {
                // Events and responses go to their own queues, and requests are only logged as
                // errors. Any other parent type matches no case and is dropped after the debug log
                // above.
                switch (messageReceived.MessageType.ParentType)
                {
                    case ParentType.BleEvent:
                        _bleEventPublisher!.PublishItem(messageReceived);
                        break;
                    case ParentType.BleResponse:
                        _bleResonsePublisher!.PublishItem(messageReceived);
                        break;
                    case ParentType.BleRequest:
                        _logger.Error(
                            $"Unexpectedly received a {messageReceived.MessageType} message. Handling of this is not yet implemented.");
                        break;
                }
            }
            catch (Exception exception)
            {
                // Publishing failures are logged here instead of propagating out of the session's
                // event handler.
                _logger.Error(
                    $"An exception occurred when publishing a BLE message received notification of type {messageReceived.MessageType}.",
                    exception);
            }
        }

        private async Task HandleBleEventAsync(ISerializedMessage message)
        {
            // The child type is a string parsed by enum member name. Enum.Parse throws if it does
            // not name a BleEvent member.
            BleEvent eventType = (BleEvent)Enum.Parse(typeof(BleEvent), message.MessageType.ChildType);
            switch (eventType)
            {
                case BleEvent.CharacteristicNotification:
                    var messageWithPayload = await _messageSerializer
                        .DeserializeAsync<IMessageWithUuidAndBinaryPayload>(message)
                        .ConfigureAwait(false);
                    // The second argument is passed as default. The side, UUID, payload bytes and
                    // a true flag carry the notification.
                    CharacteristicChanged?.Invoke(
                        this,
                        new DeviceCharacteristicChangedEventArgs(message.MessageType.Side,
                                                                 default,
                                                                 messageWithPayload.Uuid,
                                                                 messageWithPayload.Payload.ToArray(),
                                                                 true));
                    break;
                case BleEvent.Connected:
                case BleEvent.Disconnected:
                    // Connect and disconnect are not raised here. They are queued, and
                    // HandleBleConnectionStatusEvent raises them from the status queue, which
                    // outlives Open and Close.
                    _connectionStatusChangedEventPublisher.PublishItem(
                        new ConnectionStatusChangedMessage(message.MessageType.Side, eventType == BleEvent.Connected));
                    break;


                default:

                    _logger.Error($"Unhandled BleEventType {message.MessageType}");
                    break;
            }
        }

        private async Task HandleBleResponseMessage(ISerializedMessage message)
        {
            // The child type string is parsed as a BleRequestOrResponse name, and Enum.Parse
            // throws for a name that is not a member.
            BleRequestOrResponse responseType = (BleRequestOrResponse)Enum.Parse(typeof(BleRequestOrResponse), message.MessageType.ChildType);
            switch (responseType)
            {
                // Strictly meant to be synchronous.
                case BleRequestOrResponse.GetConnectedDeviceInformation:
                case BleRequestOrResponse.ReadFromCharacteristic:
                case BleRequestOrResponse.WriteToCharacteristicWithResponse:
                    // Responses to the three awaited request types are stored in the single slot,
                    // and setting the event releases the one waiting sender.
                    _lastResponseReceived = message;
                    _responseAutoResetEvent.Set();
                    break;


                // These two response types do not set the event, so they never complete a waiting
                // request; they are only deserialized and logged as a warning.
                case BleRequestOrResponse.WriteToCharacteristic:
                case BleRequestOrResponse.SubscribeToCharacteristicNotifications:
                    var errorMessage = await _messageSerializer
                        .DeserializeAsync<IMessageBase>(message)
                        .ConfigureAwait(false);
                    _logger.Warn($"{errorMessage.MessageType} error received: {errorMessage.MessageType}. {errorMessage.ErrorType} : {errorMessage.MessageType}");
                    break;

                default:

                    _logger.Warn($"Unhandled BleResponse {message.MessageType}");
                    break;
            }
        }

        #endregion

        #endregion

        #endregion

        #endregion
        #region IDisposable Members

        /// <inheritdoc />
        override protected void Dispose(bool disposing)
        {
            // Dispose first closes an open connection, which detaches the session and disposes the
            // message queues. It then disposes the status queue. The _disposedValue flag makes
            // repeat calls do nothing.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Close if we're closing and not already closed.
                    if (IsOpen)
                        Close();
                    ((IDisposable)_connectionStatusChangedEventPublisher)?.Dispose();
                }

                _disposedValue = true;
            }
        }
        #endregion
        #region Private declarations

        private readonly ICategorizedLogger _logger;

        private bool _disposedValue;

        ///<summary>Tells us that we received something and can continue.</summary>
        private readonly AsyncAutoResetEvent _responseAutoResetEvent = new AsyncAutoResetEvent(false);

        ///<summary>
        /// Manages locking on communication with remote programmer on "awaited" messages.
        /// Currently we support only one awaited transaction at a time.
        /// </summary>
        private readonly AsyncLock _communicationResonseLock = new AsyncLock();

        ///<summary>Manages locking on communication with remote programmer on non-blocking messages.</summary>
        private readonly AsyncLock _communicationNoResponseLock = new AsyncLock();

        ///<summary>
        /// this will be non-null if a meaningful response was received.
        /// Only one response comes back at a time in our case.
        ///</summary>
        private ISerializedMessage? _lastResponseReceived;

        ///<summary>Locks access to the property and member controlling open state of connection.</summary>
        private readonly object _openStatusLock = new object();

        /// <summary>
        /// This is the backing field for IsOpen and is read or written only inside that property,
        /// under _openStatusLock.
        /// </summary>
        private bool _isOpen;

        /// <summary>
        /// Both publishers are created in SubscribeToEvents and set to null in
        /// UnsubscribeFromEvents, so they exist only between Open and Close.
        /// </summary>
        private IAsyncQueuedPublication<ISerializedMessage>? _bleResonsePublisher;
        private IAsyncQueuedPublication<ISerializedMessage>? _bleEventPublisher;

        #region Remote Connections and Helpers
        
        /// <summary>
        /// Set by Open and cleared by Close. The send methods use it after the open check has
        /// passed.
        /// </summary>
        private IRemoteProgrammingSession? _remoteProgrammingSession;

        #endregion
        #region Serialization
        
        private IMessageSerializer                    _messageSerializer;

        #endregion
        #region Factories for constructing Remote Programmer Classes

        private IRemoteProgrammerCommandFactory             _remoteProgrammerCommandFactory;
        private IRemoteProgrammableDeviceFactory            _remoteProgrammableDeviceFactory;

        #endregion
        #region ReadOnly
        
        /// <summary>
        /// Created in the constructor and disposed only in Dispose, so it survives repeated Open
        /// and Close cycles.
        /// </summary>
        private readonly IAsyncQueuedPublication<ConnectionStatusChangedMessage>
            _connectionStatusChangedEventPublisher;

        #endregion
        #endregion

        #region ConnectionStatusChangedMessage Struct

        /// <summary>
        /// Carries the side and connected flag from HandleBleEventAsync, through the status queue,
        /// to HandleBleConnectionStatusEvent.
        /// </summary>
        private readonly record struct ConnectionStatusChangedMessage(MessageSide Side, bool IsConnected);

        #endregion
    }
}
