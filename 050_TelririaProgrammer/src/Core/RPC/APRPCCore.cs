/*
 * Wraps a transport layer and an RPC manager behind one object that other code uses to connect,
 * register handlers and call remote methods. The constructor picks a named-pipe or WebRTC
 * transport and gives the same statistics collector to that transport and to the RPC manager. The
 * manager's connection and unexpected-disconnection notifications are raised again as this class's
 * own events, and exceptions from their subscribers are logged instead of passed on. Typed
 * protobuf handlers are wrapped as untyped callbacks when registered. The call methods turn failed
 * results into exceptions, log them publicly and rethrow them.
 */
using Telriria.Programmer.Core.Log;
using Telriria.Programmer.Core.StatisticsCollector;
using Telriria.Programmer.Core.TransportLayer;
using Google.Protobuf;
using InternalEvents = Telriria.Programmer.Core.InternalEvents;
using ProtobufTransport = Telriria.Programmer.Core.RPC.Model;
using TransportLayer = Telriria.Programmer.Core.TransportLayer;

namespace Telriria.Programmer.Core.RPC;

internal class APRPCCore : IDisposable
{
    public event EventHandler<InternalEvents.InternalPeerConnectionEvent>? OnConnectPeerEvent;
    public event EventHandler? OnDisconnectPeerEvent;

    #region RPC
    protected TransportLayer.ITransportLayer TransportLayer;
    protected RPCManager RpcManager;

    #endregion

    #region Statistics
    public StatsCollector StatisticsCollector { get; private set; }
    #endregion
    

    #region Status
    /// <summary>
    /// Reads the connection state through RpcManager's transport rather than the field, and yields
    /// false when RpcManager is null.
    /// </summary>
    public bool IsConnected => RpcManager?.TransportLayer.IsConnected ?? false;
    /// <summary>
    /// Falls back to the enum's default value when the transport has not reported capabilities yet,
    /// so callers cannot tell "unknown" apart from the first platform value.
    /// </summary>
    public ProtobufTransport.APPlatform RemotePlatform => RpcManager?.TransportLayer.Capabilities?.Platform ?? default;

    #endregion


    public APRPCCore(TransportLayerType transportLayerType)
    {
        this.StatisticsCollector = new StatsCollector();
        
        // Only Pipe selects the named-pipe transport. Every other value goes to the WebRTC
        // transport, which also receives the enum value itself.
        switch (transportLayerType)
        {
            case TransportLayerType.Pipe:
                this.TransportLayer = new NamedPipeTransportLayer(StatisticsCollector);
                break;
             default:
                 this.TransportLayer = new WebRTCTransportLayer(transportLayerType, StatisticsCollector);
                 break;
        }
        // The collector and transport must already exist here, because both are handed to the
        // manager; the same collector instance is then shared by all three objects.
        RpcManager = new RPCManager(TransportLayer, StatisticsCollector);
        RpcManager.OnUnexpectedDisconnectionEvent += OnUnexpectedDisconnection;
        RpcManager.OnConnectionEvent += OnConnectionExtabilished;
    }
    
    /// <summary>
    /// Ends the statistics session with false before subscribers are told. Only this
    /// unexpected-disconnection path ends the session in this class.
    /// </summary>
    private void OnUnexpectedDisconnection(object? sender, EventArgs args)
    {
        StatisticsCollector.EndSession(false);
        OnDisconnectPeer();
    }
    
    private void OnConnectionExtabilished(object? sender, RpcConnectionEventArgs e)
    {
        OnConnectPeer(e.PeerID);
    }
    
    private void OnConnectPeer(string peerID)
    {
        // With no subscriber, a new connection is only logged as a warning; the peer ID is not
        // kept for later subscribers.
        if ((OnConnectPeerEvent != null))
        {
            InternalEvents.InternalPeerConnectionEvent args = new InternalEvents.InternalPeerConnectionEvent()
            {
                PeerID = peerID
            };
            // Catches subscriber exceptions so a failing handler does not propagate back into the
            // manager that raised the connection notification.
            try
            {   
                OnConnectPeerEvent.Invoke(this, args);
            }
            catch (Exception ex)
            {
                LogManager.InternalLogger.Error("RPCCore: Peer Connect event failed with exception: " + ex.Message, ex);
            }
        }
        else
        {
            LogManager.InternalLogger.Warn("RPCCore: No Peer Connection Event registered on RPC Core");
        }
    }
    private void OnDisconnectPeer()
    {
        if ((OnDisconnectPeerEvent != null))
        {
            try
            {   
                // Subscribers receive null as the EventArgs, so handlers must not dereference it.
                OnDisconnectPeerEvent.Invoke(this, null);
            }
            catch (Exception ex)
            {
                LogManager.InternalLogger.Error("RPCCore: Peer Disconnection event failed with exception: " + ex.Message, ex);
            }
        }
        else
        {
            LogManager.InternalLogger.Warn("RPCCore: No Peer Disconnection Event registered on RPC Core");
        }

    }

    public void RegisterCustomMethod<TRequest, TResponse>(string methodName, Func<TRequest, TResponse> handler)
        where TRequest : class, IMessage, new()
        where TResponse : class, IMessage, new()
    {
        // Adapts the typed handler: each incoming request is merged into a fresh TRequest before
        // the handler runs. When the request is null, the handler gets null rather than an empty
        // message.
        this.RpcManager.RegisterRpc(methodName, (requestObject) =>
        {
            TRequest data = default;
            if (requestObject != null)
            {
                data = new TRequest();
                data.MergeFrom(requestObject);
            }
            else
            {
                LogManager.InternalLogger.Warn($"APRPCServer: Request object of Custom Method {methodName} is null.");
            }

            TResponse response = handler(data);
            // A null response is reported to the caller as a RemoteHandlerThrowed failure.
            // Exceptions thrown by the handler itself are not caught in this wrapper.
            if (response == null)
            {
                LogManager.InternalLogger.Error($"APRPCServer: Custom method {methodName} return type invalid, returning failed response");
                return RpcResponseStatus.Fail(RpcStatusCode.RemoteHandlerThrowed);
            }
            return RpcResponseStatus.Success(response);
        });

    }
    public void RegisterCustomMethod<TResponse>(string methodName, Func<TResponse> handler)
        where TResponse : class, IMessage, new()
    {
        // The incoming request is ignored entirely, so this overload fits methods that take no
        // parameters.
        this.RpcManager.RegisterRpc(methodName, (_) =>
        {
            TResponse response = handler();
            if (response != null)
            {
                return RpcResponseStatus.Success(response);
            }
            else
            {
                LogManager.InternalLogger.Error($"APRPCServer: Custom method {methodName} return type invalid, returning failed response");
                return RpcResponseStatus.Fail(RpcStatusCode.RemoteHandlerThrowed);
            }
        });

    }

    /// <summary>
    /// A non-OK status is thrown inside the try block, so the catch below logs it on the public
    /// logger and rethrows it. Every failure, transport or status, is therefore logged once and
    /// still reaches the caller.
    /// </summary>
    public async Task CallRPCFast(string rpcName, IMessage data = null)
    {
        try
        {
            LogManager.InternalLogger.DebugFormat("Calling RPC named {0}", rpcName);
            var result = await this.RpcManager.CallRpc(rpcName, data, null, true).ConfigureAwait(false);
            if (!result.IsOk)
            {
                throw new TelririaProgrammerException($"The RPC {rpcName} failed: {result.StatusCode}");
            }
            LogManager.InternalLogger.DebugFormat("RPC {2} returned {0}. Status code: {1}", result.IsOk, result.StatusCode, rpcName);
        }
        catch (Exception ex)
        {
            LogManager.PublicLogger.Error($"Exception during " + rpcName + " request!", ex);
            throw;
        }
    }

    /// <summary>
    /// With fast set, the call is delegated to CallRPCFast. That path ignores ct and does not turn
    /// error messages into the Bluetooth exception.
    /// </summary>
    public async Task CallRPCWrappingBLEError(string rpcName, IMessage data = null, bool fast = false, CancellationToken ct = default)
    {
        if (fast)
        {
            await CallRPCFast(rpcName, data).ConfigureAwait(false);
            return;
        }

        try
        {
            LogManager.InternalLogger.DebugFormat("Calling RPC named {0}", rpcName);
            var result = await this.RpcManager.CallRpcAsync(rpcName, data, ct).ConfigureAwait(false);
            if (!result.IsOk)
            {
                var error = result.GetErrorMessage();
                // A failed result that carries an error message becomes a
                // TelririaProgrammerBluetoothException; only a failure without a message falls
                // back to the generic exception with the status code.
                if (error != null) throw new TelririaProgrammerBluetoothException(error);

                throw new TelririaProgrammerException($"The RPC {rpcName} failed: {result.StatusCode}");
            }

            LogManager.InternalLogger.DebugFormat("RPC {3} returned {0}. Status code: {1}, Optional error: {2}", result.IsOk, result.StatusCode, result.GetErrorMessage(), rpcName);
        }
        catch (Exception ex)
        {
            // Cancellation is rethrown without a public log entry. The check compares exact types,
            // so other subclasses of OperationCanceledException are still logged.
            if (ex.GetType() != typeof(OperationCanceledException) && ex.GetType() != typeof(TaskCanceledException))
                LogManager.PublicLogger.Error($"Exception during " + rpcName + " request!", ex);
            throw;
        }
    }

    /// <summary>
    /// Same error mapping as the non-generic overload, but with no cancellation token and no
    /// cancellation filter. Every exception, including cancellation, is logged publicly before it
    /// is rethrown.
    /// </summary>
    public async Task<T?> CallRPCWrappingBLEError<T>(string rpcName, IMessage data = null)
        where T : class, IMessage, new()
    {
        try
        {
            LogManager.InternalLogger.DebugFormat("Calling RPC named {0}", rpcName);
            var result = await this.RpcManager.CallRpcAsync(rpcName, data).ConfigureAwait(false);
            if (!result.IsOk)
            {
                var error = result.GetErrorMessage();
                if (error != null) throw new TelririaProgrammerBluetoothException(error);

                throw new TelririaProgrammerException($"The RPC {rpcName} failed: {result.StatusCode}");
            }

            LogManager.InternalLogger.DebugFormat("RPC {3} returned {0}. Status code: {1}, Optional error: {2}", result.IsOk, result.StatusCode, result.GetErrorMessage(), rpcName);
            // Runs only after a successful status. Returns the payload read as T, which the
            // signature allows to be null.
            return result.GetData<T>();
        }
        catch (Exception ex)
        {
            LogManager.PublicLogger.Error($"Exception during " + rpcName + " request!", ex);
            throw;
        }
    }

    /// <summary>
    /// Disposes only the transport layer. The RPC manager and the handlers subscribed in the
    /// constructor are left as they are.
    /// </summary>
    public void Dispose()
    {
        TransportLayer?.Dispose();
    }
}
/// <summary>
/// Maps readable member names to the method-name strings. The string is what identifies the method,
/// and some strings differ from their member name, for example ReadPeripheralMTU is "getMTU" and
/// DisconnectAllPeripherals is "disconnectAllPeripheral".
/// </summary>
internal static class APRPCName
{
    public static string InitializeCore = "initializeCore";
    public static string ClientVersion = "clientVersion";
    public static string StartScanning = "startScanning";
    public static string StopScanning = "stopScanning";
    public static string ConnectPeripheral = "connectPeripheral";
    public static string DisconnectPeripheral = "disconnectPeripheral";
    public static string CancelConnection = "cancelConnection";
    public static string LoadConnectedPeripherals = "loadConnectedPeripherals";
    public static string DisconnectAllPeripherals = "disconnectAllPeripheral";
    public static string DiscoverServices = "discoverServices";
    public static string DiscoverIncludedServices = "discoverIncludedServices";
    public static string DiscoverCharacteristics = "discoverCharacteristics";
    public static string WriteCharacteristic = "writeCharacteristic";
    public static string ReadCharacteristic = "readCharacteristic";
    public static string NotifyCharacteristicEnabled = "notifyCharacteristicEnabled";
    public static string DiscoverDescriptors = "discoverDescriptors";
    public static string WriteDescriptor = "writeDescriptor";
    public static string ReadDescriptor = "readDescriptor";
    public static string ReadPeripheralRSSI = "readPeripheralRSSI";
    public static string ReadPeripheralMTU = "getMTU";
    public static string UpdateCentralState = "updateCentralState";
    public static string UpdateDiscoveredPeripherals = "updateDiscoveredPeripherals";
    public static string UpdatePeripheral = "updatePeripheral";
    public static string UpdateCharacteristicValue = "updateCharacteristicValue";
    public static string UpdateDescriptorValue = "updateDescriptorValue";
}
