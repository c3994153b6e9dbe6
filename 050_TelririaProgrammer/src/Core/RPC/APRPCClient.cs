/*
 * Client side of an RPC link that drives Bluetooth LE operations on a remote peer and receives its
 * notifications. The constructor registers five incoming RPC names with handlers and subscribes to
 * the transport layer's raw message channel. ConnectWithPeerID must run before anything else: it
 * opens the link, checks version compatibility, initializes the remote core, stores the returned
 * capabilities and starts a statistics session. Most outgoing methods wrap their arguments in a
 * request model and pass it to CallRPCWrappingBLEError; SendMessageToWebApp uses the transport
 * layer directly instead. Each incoming handler parses the protobuf payload, raises the matching
 * event, and turns the outcome into an RpcResponseStatus.
 */
using System.Text.Json;
using Telriria.Programmer.Core.InternalEvents;
using Telriria.Programmer.Core.Log;
using Telriria.Programmer.Core.RPC.Model;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Int32Value = Google.Protobuf.WellKnownTypes.Int32Value;

namespace Telriria.Programmer.Core.RPC;

/// <summary>
/// This class implements the logic to send & serve all the RPCs to a connected peer.
/// </summary>
internal class APRPCClient : APRPCCore
{
    /// <summary>
    /// Raised by the private handlers below when the peer calls the matching RPC. If an event has
    /// no subscriber, its handler does not raise it and returns ApplicationError.
    /// </summary>
    public event EventHandler<InternalPeripheralDiscoverEvent> OnUpdateDiscoveredPeripheralsEvent;
    public event EventHandler<InternalPeripheralUpdateEvent> OnPeripheralUpdateEvent;
    public event EventHandler<InternalCharacteristicValueChangedEvent> OnCharacteristicValueChangeEvent;
    public event EventHandler<InternalDescriptorValueChangedEvent> OnDescriptorValueChangeEvent;
    /// <summary>
    /// Raised for every message on the transport layer's message channel. The RPC manager is not
    /// involved, so no status is returned for these messages.
    /// </summary>
    public event EventHandler<JsonElement> OnReceiveMessagesEvent;

    public event EventHandler<InternalCentralStateUpdateEvent> OnCentralStateUpdateEvent;

    public APRPCClient(TransportLayerType tl) : base(tl)
    {
        // Each handler gets the raw payload bytes and returns an RpcResponseStatus to the RPC
        // manager. The handlers read the events declared above, so the events can be subscribed
        // after construction.
        RpcManager.RegisterRpc(APRPCName.UpdateCentralState, OnCentralStateUpdate);
        RpcManager.RegisterRpc(APRPCName.UpdateDiscoveredPeripherals, OnUpdateDiscoveredPeripherals);
        RpcManager.RegisterRpc(APRPCName.UpdatePeripheral, OnPeripheralUpdated);
        RpcManager.RegisterRpc(APRPCName.UpdateCharacteristicValue, OnCharacteristicValueChange);
        RpcManager.RegisterRpc(APRPCName.UpdateDescriptorValue, OnDescriptorValueChanged);
        TransportLayer.OnReceiveMessageEvent += OnReceiveMessages;
    }

    /// <summary>
    /// Connect to a Peer using its ID
    /// </summary>
    /// <param name="peerID">Peer ID to connect</param>
    /// <exception cref="TelririaProgrammerException">
    /// if the remote version is not compatible with this client.
    /// </exception>
    public async Task ConnectWithPeerID(
        string peerID,
        CancellationToken cancellationToken = default)
    {
        // Set only after the RPC manager has opened the link. This lets the catch block tell a
        // failed connect, which is only rethrown, apart from a failure during the handshake, which
        // must also tear down the open link.
        bool connectionSucceeded = false;
        try
        {
            await RpcManager.ConnectWithPeerID(peerID, cancellationToken).ConfigureAwait(false);
            connectionSucceeded = true;

            // Verify that server & client version are compatible

            ServerVersion serverVersion = await SendClientVersion().ConfigureAwait(false);
            // A null reply is treated as incompatible. The ?. operators then put an empty version
            // into the log and exception text.
            if (serverVersion is null || serverVersion.IsCompatible is false)
            {
                LogManager.PublicLogger.Error(
                    $"Server version ({serverVersion?.Version}) is not compatible with this version ({Constants.CoreVersion}) of client! Disconnecting peer!");
                LogManager.InternalLogger.Error(
                    $"Server version ({serverVersion?.Version}) is not compatible with this version ({Constants.CoreVersion}) of client! Disconnecting peer!");
                // The catch block below handles this throw. Because connectionSucceeded is already
                // true, it disconnects the peer before rethrowing.
                throw new TelririaProgrammerException(
                    $"The remote version of AP ({serverVersion?.Version}) is not compatible with this version ({Constants.CoreVersion})! Disconnecting peer!");
            }

            TelririaProgrammerCapabilities capabilities = await SendCoreInitialization().ConfigureAwait(false);
            // If the server returns null capabilities, a default instance is stored, so this step
            // never leaves TransportLayer.Capabilities null.
            TransportLayer.Capabilities = capabilities ?? new TelririaProgrammerCapabilities();

            LogManager.InternalLogger.DebugFormat(
                "RPCClient: Connection with Peer ID {0} succeeded, remote platform is {1}",
                peerID, TransportLayer.Capabilities.Platform);
            // Reached only after the full handshake. serverVersion is non-null here because a null
            // reply threw above.
            StatisticsCollector.StartSession(new StatisticsCollector.SessionInfo()
            {
                PeerID = peerID,
                ProgrammerVersion = Globals.TelririaProgrammerVersion,
                AreVersionsCompatible = serverVersion.IsCompatible,
                SDKVersion = serverVersion.Version,
                RemoteAppPlatform = TransportLayer.Capabilities.Platform.ToString()
            });
        }
        catch (Exception)
        {
            if (connectionSucceeded)
            {
                // DisconnectPeer also ends the statistics session, even when StartSession was
                // never reached.
                await DisconnectPeer().ConfigureAwait(false);
            }

            // A bare throw rethrows the original exception with its stack trace. The caller sees
            // the real cause, not any error from the disconnect.
            throw;
        }
    }

    /// <summary>
    /// Disconnect from the Peer and cleanup everything
    /// </summary>
    public async Task DisconnectPeer()
    {
        // Stop the session in the Statistics module
        await StatisticsCollector.EndSession(true).ConfigureAwait(false);

        // The statistics session is ended before the RPC link is closed.
        await RpcManager.Disconnect().ConfigureAwait(false);
    }

    /// <summary>
    /// Send a message through the well-known message exchange channel.
    ///
    /// This function is implemented only over the TransportLayer object, and does not go through the RPC manager.
    ///
    /// </summary>
    /// <exception cref="TelririaProgrammerException">Throws an exception if the message could not be sent.</exception>
    public async Task SendMessageToWebApp(JsonElement message)
    {
        // SendMessage reports failure as false instead of throwing, so this line converts false
        // into an exception for callers.
        if (!await TransportLayer.SendMessage(message).ConfigureAwait(false))
            throw new TelririaProgrammerException("Unable to send custom message");
    }

    /// <summary>
    /// Sent with no payload. It must follow the version check, as ConnectWithPeerID orders it.
    /// </summary>
    private Task<TelririaProgrammerCapabilities> SendCoreInitialization()
        => CallRPCWrappingBLEError<TelririaProgrammerCapabilities>(APRPCName.InitializeCore, null);

    private Task<ServerVersion> SendClientVersion() => CallRPCWrappingBLEError<ServerVersion>(APRPCName.ClientVersion,
        new RPC.Model.ClientVersion() { Version = Constants.CoreVersion });

    /// <summary>
    /// serviceUUIDs goes into the scan request's constructor, and ignoreNonConnectable sets its
    /// IgnoreNonConnectableAdvertisement flag.
    /// </summary>
    public Task StartScanning(bool ignoreNonConnectable, UUID[] serviceUUIDs)
        => CallRPCWrappingBLEError(APRPCName.StartScanning,
            new ScanForPeripheralsRequest(serviceUUIDs) { IgnoreNonConnectableAdvertisement = ignoreNonConnectable });

    public Task StopScanning() => CallRPCWrappingBLEError(APRPCName.StopScanning, null);

    /// <summary>
    /// Both cancellation cases are swallowed, so a cancelled connect returns normally and the
    /// caller cannot tell it from success. TaskCanceledException derives from
    /// OperationCanceledException, so it must be caught first. It is answered by cancelling the
    /// pending connection. Any other OperationCanceledException is taken to mean the peripheral is
    /// already connected, so it is disconnected instead.
    /// </summary>
    public async Task Connect(UUID deviceUUID, CancellationToken ct)
    {
        try
        {
            // The token ct is passed to the RPC call, so cancelling it ends up in one of the two
            // catch blocks below.
            await CallRPCWrappingBLEError(APRPCName.ConnectPeripheral, deviceUUID, false, ct)
                .ConfigureAwait(false);
        }
        catch (TaskCanceledException)
        {
            // An exception from this cleanup call is not caught here and replaces the
            // cancellation.
            await CancelPeripheralConnection(deviceUUID)
                .ConfigureAwait(false);
            LogManager.PublicLogger.Debug($"Canceled connection to peripheral with UUID {deviceUUID.Uuid}");
        }
        catch (OperationCanceledException)
        {
            await Disconnect(deviceUUID)
                .ConfigureAwait(false);
            LogManager.PublicLogger.Debug(
                $"Canceled connection to peripheral with UUID {deviceUUID.Uuid} but with peripheral already connected");
        }
    }

    public Task Disconnect(UUID peripheral)
        => CallRPCWrappingBLEError(APRPCName.DisconnectPeripheral, peripheral);

    public Task CancelPeripheralConnection(UUID deviceUUID)
        => CallRPCWrappingBLEError(APRPCName.CancelConnection, deviceUUID);

    public Task DisconnectAllPeripherals() => CallRPCWrappingBLEError(APRPCName.DisconnectAllPeripherals, null);

    public Task ReadPeripheralRSSI(UUID peripheralID)
        => CallRPCWrappingBLEError(APRPCName.ReadPeripheralRSSI, peripheralID);

    /// <summary>
    /// The MTU comes back wrapped in a protobuf Int32Value. withResponse is forwarded unchanged in
    /// the MtuRequest.
    /// </summary>
    public Task<Int32Value> ReadPeripheralMTU(UUID peripheralID, bool withResponse) =>
        CallRPCWrappingBLEError<Int32Value>(APRPCName.ReadPeripheralMTU,
            new MtuRequest { PeripheralUUID = peripheralID, WithResponse = withResponse });

    /// <summary>
    /// Unlike most calls here, this one returns the response model to the caller.
    /// </summary>
    public Task<LoadPairedPeripheralsResponse> LoadConnectedPeripherals(UUID[] serviceUUIDs) =>
        CallRPCWrappingBLEError<LoadPairedPeripheralsResponse>(APRPCName.LoadConnectedPeripherals,
            new LoadPairedPeripheralsRequest(serviceUUIDs));

    /// <summary>
    /// serviceUUIDs goes into the request constructor, and the peripheral is set afterwards by the
    /// initializer.
    /// </summary>
    public Task DiscoverServices(UUID peripheralUUID, UUID[] serviceUUIDs) => CallRPCWrappingBLEError(
        APRPCName.DiscoverServices, new DiscoverServicesRequest(serviceUUIDs) { PeripheralUUID = peripheralUUID }
    );

    /// <summary>
    /// parentServiceID fills the request's ServiceUUID, and serviceUUIDs lists the included
    /// services to look for.
    /// </summary>
    public Task DiscoverIncludedServices(UUID peripheralUUID, UUID parentServiceID, UUID[] serviceUUIDs)
        => CallRPCWrappingBLEError(APRPCName.DiscoverIncludedServices,
            new DiscoverIncludedServicesRequest(serviceUUIDs) { PeripheralUUID = peripheralUUID, ServiceUUID = parentServiceID });

    public Task DiscoverCharateristicsForService(UUID periph, UUID service, UUID[] characteristicUUIDs) =>
        CallRPCWrappingBLEError(APRPCName.DiscoverCharacteristics, new DiscoverCharacteristicsRequest(characteristicUUIDs)
        { PeripheralUUID = periph, ServiceUUID = service });

    /// <summary>
    /// ByteString.CopyFrom copies value, so the caller may reuse the array once this method
    /// returns. fast is forwarded to the base call; WriteDescriptorValue has no such option.
    /// </summary>
    public Task WriteCharacteristicValue(UUID periph, UUID service, UUID characteristic, bool withResponse, byte[] value, bool fast = false) =>
        CallRPCWrappingBLEError(APRPCName.WriteCharacteristic, new UpdateCharacteristicValueRequest
        {
            Request = new CharacteristicValueRequest()
            {
                PeripheralUUID = periph,
                ServiceUUID = service,
                CharacteristicUUID = characteristic,
                WithResponse = withResponse,
                Value = ByteString.CopyFrom(value)
            }
        }, fast);

    /// <summary>
    /// Only the three UUIDs are sent. The returned Task carries no value.
    /// </summary>
    public Task ReadCharacteristicValue(UUID periph, UUID service, UUID characteristic, bool fast = false) =>
        CallRPCWrappingBLEError(APRPCName.ReadCharacteristic, new UpdateCharacteristicValueRequest
        {
            Request = new CharacteristicValueRequest()
            {
                PeripheralUUID = periph,
                ServiceUUID = service,
                CharacteristicUUID = characteristic,
            }
        }, fast);

    /// <summary>
    /// state fills NotifyState, so the same RPC both enables and disables notifications.
    /// </summary>
    public Task SetNotifyCharacteristicValue(UUID peripheralUUID, UUID serviceUUID, UUID characteristicUUID, bool state, bool fast = false) =>
        CallRPCWrappingBLEError(APRPCName.NotifyCharacteristicEnabled, new SetNotifyValueRequest()
        {
            PeripheralUUID = peripheralUUID,
            ServiceUUID = serviceUUID,
            CharacteristicUUID = characteristicUUID,
            NotifyState = state
        }, fast);

    /// <summary>
    /// Only the three UUIDs are sent; the returned Task carries no value.
    /// </summary>
    public Task DiscoverDescriptors(UUID periph, UUID service, UUID characteristic) =>
        CallRPCWrappingBLEError(APRPCName.DiscoverDescriptors, new DiscoverDescriptorsRequest
        {
            PeripheralUUID = periph,
            ServiceUUID = service,
            CharacteristicUUID = characteristic
        });

    /// <summary>
    /// The value is copied into a ByteString, as in WriteCharacteristicValue.
    /// </summary>
    public Task WriteDescriptorValue(UUID peripheralID, UUID service, UUID characteristic, UUID descriptor,
        byte[] value) =>
        CallRPCWrappingBLEError(APRPCName.WriteDescriptor, new DescriptorValueRequest()
        {
            PeripheralUUID = peripheralID,
            ServiceUUID = service,
            CharacteristicUUID = characteristic,
            DescriptorUUID = descriptor,
            Value = ByteString.CopyFrom(value)
        });

    /// <summary>
    /// Uses the same request model as WriteDescriptorValue but leaves Value unset.
    /// </summary>
    public Task ReadDescriptorValue(UUID peripheralID, UUID service, UUID characteristic, UUID descriptor) =>
        CallRPCWrappingBLEError(APRPCName.ReadDescriptor,
            new DescriptorValueRequest()
            {
                PeripheralUUID = peripheralID,
                ServiceUUID = service,
                CharacteristicUUID = characteristic,
                DescriptorUUID = descriptor,
            });

    // Private handlers

    private void OnReceiveMessages(object c, JsonElement message)
    {
        // Forwards the message unchanged, with this client as the sender.
        OnReceiveMessagesEvent?.Invoke(this, message);
    }

    /// <summary>
    /// Every incoming handler follows the same pattern. The payload is merged into a fresh protobuf
    /// message. With no subscriber, the handler returns ApplicationError. A subscriber exception
    /// gives RemoteHandlerThrowed, and otherwise the result is Success. This handler also lets
    /// subscribers set args.ErrorMessage to return SpecificApplicationError with that text.
    /// </summary>
    private RpcResponseStatus OnCharacteristicValueChange(byte[] responseObject)
    {
        var request = new UpdateCharacteristicValueRequest();
        // Malformed bytes make MergeFrom throw. This happens outside the try block, so the
        // exception reaches the RPC manager.
        request.MergeFrom(responseObject);
        if (OnCharacteristicValueChangeEvent is not null)
        {
            var args = new InternalCharacteristicValueChangedEvent(request.Request)
            {
                IsWriteResponse = request.IsWriteResponse
            };
            try
            {
                // With several subscribers, an exception in one stops the rest from running.
                OnCharacteristicValueChangeEvent.Invoke(this, args);
            }
            catch (Exception e)
            {
                LogManager.InternalLogger.Error(
                    $"RPCClient: {nameof(OnCharacteristicValueChangeEvent)} generated an exception: {e.Message}", e);
                return RpcResponseStatus.Fail(RpcStatusCode.RemoteHandlerThrowed);
            }

            // All subscribers share one args object, so the last non-null ErrorMessage written
            // decides the status.
            return args.ErrorMessage is null
                ? RpcResponseStatus.Success()
                : RpcResponseStatus.Fail(RpcStatusCode.SpecificApplicationError, args.ErrorMessage);
        }

        LogManager.InternalLogger.Warn("RPCClient: No Characteristic Value Change event registered on RPC Core");
        return RpcResponseStatus.Fail(RpcStatusCode.ApplicationError);
    }

    private RpcResponseStatus OnCentralStateUpdate(byte[] responseObject)
    {
        UpdateCentralStateRequest request = new UpdateCentralStateRequest();
        // Same parse-then-raise pattern. NewState is copied into the event args unchanged.
        request.MergeFrom(responseObject);
        if (OnCentralStateUpdateEvent is not null)
        {
            var args = new InternalCentralStateUpdateEvent()
            {
                NewState = request.NewState
            };

            try
            {
                OnCentralStateUpdateEvent.Invoke(this, args);
            }
            catch (Exception e)
            {
                LogManager.InternalLogger.Error(
                    $"RPCClient: {nameof(OnCentralStateUpdateEvent)} generated an exception: {e.Message}", e);
                return RpcResponseStatus.Fail(RpcStatusCode.RemoteHandlerThrowed);
            }

            return RpcResponseStatus.Success();
        }

        LogManager.InternalLogger.Warn("RPCClient: No Central State Update event registered on RPC Core");
        return RpcResponseStatus.Fail(RpcStatusCode.ApplicationError);
    }

    private RpcResponseStatus OnDescriptorValueChanged(byte[] responseObject)
    {
        DescriptorValueRequest request = new DescriptorValueRequest();
        request.MergeFrom(responseObject);
        if (OnDescriptorValueChangeEvent is not null)
        {
            // The whole parsed request is passed to the event args constructor.
            var args = new InternalDescriptorValueChangedEvent(request);
            try
            {
                OnDescriptorValueChangeEvent.Invoke(this, args);
            }
            catch (Exception e)
            {
                // Unlike the other handlers, this log text uses a literal name instead of nameof.
                LogManager.InternalLogger.Error(
                    $"RPCClient: OnUpdateDescriptorValue generated an exception: {e.Message}", e);
                return RpcResponseStatus.Fail(RpcStatusCode.RemoteHandlerThrowed);
            }

            return RpcResponseStatus.Success();
        }

        LogManager.InternalLogger.Warn("RPCClient: No Descriptor Value Update event registered on RPC Core");
        return RpcResponseStatus.Fail(RpcStatusCode.ApplicationError);
    }

    private RpcResponseStatus OnUpdateDiscoveredPeripherals(byte[] responseObject)
    {
        DiscoveredPeripheralMessage message = new DiscoveredPeripheralMessage();
        message.MergeFrom(responseObject);
        if (OnUpdateDiscoveredPeripheralsEvent is not null)
        {
            // The advertisement map is rebuilt as a plain dictionary with byte-array values.
            // Subscribers get copies that do not depend on the protobuf message.
            var args = new InternalPeripheralDiscoverEvent
            {
                Peripheral = message.DiscoveredPeripheral,
                AdvertisementData = new Dictionary<string, byte[]>(),
                IsConnectable = message.IsConnectable
            };
            foreach (var v in message.AdvertisementData)
            {
                // ToByteArray copies each ByteString. For example, an entry with a 3-byte value
                // becomes a new 3-byte array under the same key.
                args.AdvertisementData.Add(v.Key, v.Value.ToByteArray());
            }

            try
            {
                OnUpdateDiscoveredPeripheralsEvent.Invoke(this, args);
            }
            catch (Exception e)
            {
                LogManager.InternalLogger.Error(
                    $"RPCClient: {nameof(OnUpdateDiscoveredPeripherals)} generated an exception: {e.Message}", e);
                return RpcResponseStatus.Fail(RpcStatusCode.RemoteHandlerThrowed);
            }

            return RpcResponseStatus.Success();
        }

        LogManager.InternalLogger.Warn("RPCClient: No Peripheral Discovered event registered on RPC Core");
        return RpcResponseStatus.Fail(RpcStatusCode.ApplicationError);
    }

    private RpcResponseStatus OnPeripheralUpdated(byte[] responseObject)
    {
        UpdatePeripheralRequest request = new UpdatePeripheralRequest();
        request.MergeFrom(responseObject);
        if (OnPeripheralUpdateEvent is not null)
        {
            // The whole parsed request is passed to the event args constructor.
            InternalPeripheralUpdateEvent args = new InternalPeripheralUpdateEvent(request);
            try
            {
                OnPeripheralUpdateEvent.Invoke(this, args);
            }
            catch (Exception e)
            {
                LogManager.InternalLogger.Error(
                    $"RPCClient: {nameof(OnPeripheralUpdateEvent)} generated an exception: {e.Message}", e);
                return RpcResponseStatus.Fail(RpcStatusCode.RemoteHandlerThrowed);
            }

            return RpcResponseStatus.Success();
        }

        // Unlike the other handlers, this one logs no warning when no subscriber is registered.
        return RpcResponseStatus.Fail(RpcStatusCode.ApplicationError);
    }
}
