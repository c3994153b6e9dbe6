/*
 * Sends and answers remote procedure calls as protobuf RemoteProcedureCall messages over an
 * ITransportLayer. CallRpc gives each call an id from an interlocked counter and parks a
 * TaskCompletionSource in _pendingCalls under that id. OnReceiveData completes that entry when a
 * response with the same id arrives; a deadline, a cancel or a disconnection removes the entry
 * instead. Incoming requests are looked up in _methods and run on the thread pool by AnswerAsync,
 * which sends back a response with the same id unless the request asked for none. Both Disconnect
 * and a transport drop fail every pending call with Disconnected.
 */
using System.Collections.Concurrent;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Telriria.Programmer.Core.Log;
using Telriria.Programmer.Core.RPC.Model;
using Telriria.Programmer.Core.StatisticsCollector;
using Telriria.Programmer.Core.TransportLayer;

namespace Telriria.Programmer.Core.RPC;

/// <summary>
/// Remote procedure calls over a transport layer. A call travels as a RemoteProcedureCall with a
/// fresh id; the peer runs the method registered under its name and answers with a reply of the
/// same id, which completes the call. A call the peer does not answer within the transport's
/// deadline fails with DeadlineExceeded; a fast call, where the peer allows them, asks for no
/// reply and completes once sent.
/// </summary>
internal class RPCManager
{
    /// <summary>
    /// Handlers by call name; a handler receives the payload bytes, or null when the payload was
    /// empty.
    /// </summary>
    private readonly ConcurrentDictionary<string, Func<byte[], RpcResponseStatus>> _methods = new();
    /// <summary>
    /// Each entry is taken out only through TryRemove, by whichever path gets there first: a reply,
    /// the deadline, a cancel, a send failure or a disconnection. So each call is completed at most
    /// once.
    /// </summary>
    private readonly ConcurrentDictionary<int, TaskCompletionSource<RpcResult>> _pendingCalls = new();
    private readonly RpcStatisticsSource _statistics;
    /// <summary>
    /// Interlocked.Increment makes the first id 1; past int.MaxValue it wraps to int.MinValue.
    /// </summary>
    private int _lastCallId;
    /// <summary>
    /// Written by Disconnect and ConnectWithPeerID and read on the transport's disconnection
    /// callback, hence volatile; it tells a requested disconnection from an unexpected one.
    /// </summary>
    private volatile bool _disconnecting;

    public event EventHandler OnUnexpectedDisconnectionEvent;
    public event EventHandler<RpcConnectionEventArgs> OnConnectionEvent;

    public RPCManager(ITransportLayer transportLayer, StatsCollector statisticsCollector)
    {
        TransportLayer = transportLayer;
        // Reuses an existing source, so managers sharing one collector add to the same counters.
        _statistics = statisticsCollector.GetSource<RpcStatisticsSource>() ?? statisticsCollector.CreateSource<RpcStatisticsSource>();
        TransportLayer.OnReceiveDataEvent += OnReceiveData;
        // Re-raised with this manager as sender and the transport's peer id copied over.
        TransportLayer.OnConnectionEvent += (_, e) => OnConnectionEvent?.Invoke(this, new RpcConnectionEventArgs { PeerID = e.PeerId });
        TransportLayer.OnDisconnectionEvent += OnTransportDisconnected;
    }

    public ITransportLayer TransportLayer { get; }

    /// <summary>Registers the method the peer calls by that name; a later registration replaces it.</summary>
    public void RegisterRpc(string name, Func<byte[], RpcResponseStatus> method)
    {
        _methods[name] = method;
    }

    public async Task ConnectWithPeerID(string peerID, CancellationToken cancellationToken = default)
    {
        // Cleared before connecting, so a later transport drop is reported as unexpected again.
        _disconnecting = false;
        if (!TransportLayer.Initialized)
        {
            TransportLayer.InitializeTransportLayer();
        }

        await TransportLayer.ConnectWithPeerID(peerID, cancellationToken).ConfigureAwait(false);
    }

    public async Task Disconnect()
    {
        // Set before the transport disconnects, so the disconnection event raised meanwhile does
        // not count as unexpected.
        _disconnecting = true;
        await TransportLayer.Disconnect().ConfigureAwait(false);
        // Fails whatever is still pending; entries already failed by OnTransportDisconnected are
        // gone and are not completed twice.
        FailPendingCalls(RpcStatusCode.Disconnected);
    }

    public Task<RpcResult> CallRpcAsync(string name, IMessage data, CancellationToken cancellationToken = default)
        => CallRpc(name, data, null, false, cancellationToken);

    /// <summary>
    /// Calls the peer's method. deadline null takes the transport's deadline. Cancelling the token
    /// while the reply is awaited throws TaskCanceledException.
    /// </summary>
    public async Task<RpcResult> CallRpc(string name, IMessage data, TimeSpan? deadline, bool fast, CancellationToken cancellationToken = default)
    {
        // NoResponse is set only when fast is asked for and the transport enables fast RPCs; null
        // Capabilities counts as disabled. Null data goes out as an empty payload, which the
        // receiver turns into null.
        var call = new RemoteProcedureCall
        {
            Id = Interlocked.Increment(ref _lastCallId),
            Name = name,
            Created = Timestamp.FromDateTime(DateTime.UtcNow),
            NoResponse = fast && (TransportLayer.Capabilities?.AreFastRPCsEnabled ?? false),
            Data = data?.ToByteString() ?? ByteString.Empty
        };
        byte[] bytes = call.ToByteArray();

        if (call.NoResponse)
        {
            // No pending entry is kept on this path, so Success only means the transport accepted
            // the bytes.
            bool sentFast = await Send(bytes).ConfigureAwait(false);
            _statistics.IncreaseSentBytes(bytes.Length);
            return new RpcResult(sentFast ? RpcStatusCode.Success : RpcStatusCode.TransportError);
        }

        // RunContinuationsAsynchronously keeps the caller's continuation off the receive thread
        // that calls TrySetResult.
        var reply = new TaskCompletionSource<RpcResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Registered before sending, so a reply that arrives before Send returns still finds its
        // entry.
        _pendingCalls[call.Id] = reply;
        _statistics.CollectSentRPCRequest(call, bytes.Length);
        if (!await Send(bytes).ConfigureAwait(false))
        {
            _pendingCalls.TryRemove(call.Id, out _);
            _statistics.IncreaseFailedRPC();
            return new RpcResult(RpcStatusCode.TransportError);
        }

        // For example, a deadline of 2 s waits 2 s whatever the transport type; null falls back to
        // the per-type timeout.
        var timeout = deadline ?? TransportLayerUtilities.GetRPCDeadlineTimeout(TransportLayer.Type);
        // Cancelling the caller's token cancels the delay, which ends the WhenAny just as an
        // expired deadline does.
        using var waitEnd = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var finished = await Task.WhenAny(reply.Task, Task.Delay(timeout, waitEnd.Token)).ConfigureAwait(false);
        // Stops the delay timer when the reply won the race.
        waitEnd.Cancel();
        if (finished == reply.Task)
        {
            return await reply.Task.ConfigureAwait(false);
        }

        // Removed so that a reply arriving later is counted as discarded and not delivered.
        _pendingCalls.TryRemove(call.Id, out _);
        // If the delay ended because the caller cancelled, this is a cancellation and not a
        // deadline expiry.
        if (cancellationToken.IsCancellationRequested)
        {
            throw new TaskCanceledException($"The RPC {name} was cancelled.");
        }

        _statistics.IncreaseTimedoutsRPC();
        LogManager.InternalLogger.WarnFormat("RPCManager: RPC {0} got no reply within {1}", name, timeout);
        return new RpcResult(RpcStatusCode.DeadlineExceeded);
    }

    private async Task<bool> Send(byte[] bytes)
    {
        try
        {
            // A disconnected transport yields false without calling SendData. Exceptions are
            // logged and also become false, so callers only ever see a bool.
            return TransportLayer.IsConnected && await TransportLayer.SendData(bytes).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            LogManager.InternalLogger.Error("RPCManager: sending failed", e);
            return false;
        }
    }

    private void OnReceiveData(object sender, TLDataEvent e)
    {
        RemoteProcedureCall call;
        try
        {
            // Any received data that does not parse is logged, counted and dropped.
            call = RemoteProcedureCall.Parser.ParseFrom(e.Data);
        }
        catch (InvalidProtocolBufferException ex)
        {
            LogManager.InternalLogger.Error("RPCManager: received data is no RPC", ex);
            _statistics.IncreaseDiscardedRequests();
            return;
        }

        if (call.IsResponse)
        {
            if (_pendingCalls.TryRemove(call.Id, out var reply))
            {
                _statistics.CollectReceivedRPCResponse(call, e.Data.Length);
                reply.TrySetResult(new RpcResult(call));
            }
            else
            {
                // The caller gave up waiting (deadline or cancel) before the reply came.
                _statistics.IncreaseDiscardedResponses();
            }

            return;
        }

        _statistics.CollectReceivedRPCRequest(call, e.Data.Length);
        // Methods run off the transport's receive thread, so a method may itself call the peer.
        _ = Task.Run(() => AnswerAsync(call));
    }

    private async Task AnswerAsync(RemoteProcedureCall call)
    {
        RpcResponseStatus status;
        // An unknown name is still answered, with MethodNotFound.
        if (!_methods.TryGetValue(call.Name, out var method))
        {
            LogManager.InternalLogger.WarnFormat("RPCManager: no method {0} registered", call.Name);
            status = RpcResponseStatus.Fail(RpcStatusCode.MethodNotFound);
        }
        else
        {
            try
            {
                // A handler that returns null is answered with the same status as one that throws.
                status = method(call.Data.IsEmpty ? null : call.Data.ToByteArray()) ?? RpcResponseStatus.Fail(RpcStatusCode.RemoteHandlerThrowed);
            }
            catch (Exception ex)
            {
                LogManager.InternalLogger.Error($"RPCManager: method {call.Name} threw", ex);
                status = RpcResponseStatus.Fail(RpcStatusCode.RemoteHandlerThrowed);
            }
        }

        // For a fast call the handler still runs, but nothing is sent back.
        if (call.NoResponse)
        {
            return;
        }

        var response = new RemoteProcedureCall
        {
            Id = call.Id,
            Name = call.Name,
            IsResponse = true,
            Created = Timestamp.FromDateTime(DateTime.UtcNow),
            StatusCode = (int)status.StatusCode,
            Data = status.Data?.ToByteString() ?? ByteString.Empty,
            Error = status.ErrorMessage
        };
        byte[] bytes = response.ToByteArray();
        if (await Send(bytes).ConfigureAwait(false))
        {
            _statistics.CollectSentRPCResponse(response, bytes.Length);
        }
        else
        {
            // The caller then sees no reply and ends with DeadlineExceeded.
            _statistics.IncreaseFailedRPC();
        }
    }

    private void OnTransportDisconnected(object sender, EventArgs e)
    {
        // Pending calls are failed before listeners learn of the drop.
        FailPendingCalls(RpcStatusCode.Disconnected);
        if (!_disconnecting)
        {
            OnUnexpectedDisconnectionEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    private void FailPendingCalls(RpcStatusCode statusCode)
    {
        // The keys are a snapshot, and TryRemove skips ids that a concurrent reply or timeout has
        // already taken.
        foreach (var id in _pendingCalls.Keys)
        {
            if (_pendingCalls.TryRemove(id, out var reply))
            {
                reply.TrySetResult(new RpcResult(statusCode));
            }
        }
    }
}
