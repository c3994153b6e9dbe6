/*
 * Keeps one ClientWebSocket at a time. TryConnect drops any previous socket, connects within
 * SocketTimeout and starts ReceiveLoop on the thread pool; the loop joins frames into whole text
 * messages and hands each to Dispatch. Dispatch reads the envelope, raises the matching event, and
 * records the programmer's id from auth and the app ids from roomPeers. Sends are serialized by a
 * semaphore and capped by SocketMaximumEmitDuration, and they report failure as false. Disconnect
 * cancels the loop, closes the socket and clears the ids, and only a loss it did not cause raises
 * onSignalingManagerDisconnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Telriria.Programmer.Core.Log;
using Telriria.Programmer.Core.Signaling.EventArguments;
using Telriria.Programmer.Core.Signaling.Model;

namespace Telriria.Programmer.Core.Signaling
{
    /// <summary>
    /// Signaling over a web socket to the server at the transport's base URL. Every message is a
    /// JSON object {"method": name, "data": payload}; the payloads are the Signaling.Model types.
    /// The server greets with "auth" (this programmer's id and the ICE servers), lists the room with
    /// "roomPeers", and relays "answer", "candidate", "hangup", "callState" and "message" from the
    /// remote applications; the programmer sends "roomJoin", "offer", "candidate" and "message".
    /// </summary>
    internal sealed class SignalingManager : ISignalingManager
    {
        private readonly Uri _serverUri;
        /// <summary>
        /// ClientWebSocket allows one outstanding send at a time, so every send waits on this.
        /// </summary>
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private ClientWebSocket _socket;
        /// <summary>
        /// Per connection; Disconnect cancels it so that the receive loop ends without reporting a
        /// lost connection.
        /// </summary>
        private CancellationTokenSource _receiving;

        public event EventHandler<AuthResponse.IceConfig> onReceiveICEServers;
        public event EventHandler<CallState> onPatientStatusChanged;
        public event EventHandler<Candidate> onReceiveICECandidates;
        public event EventHandler<string> onReceiveRemoteAnswer;
        public event EventHandler onReceiveRemoteHangup;
        public event EventHandler<IList<RoomPeer>> onRoomPeersUpdated;
        public event EventHandler onSignalingManagerDisconnected;
        public event EventHandler<JsonElement> OnA1PMessageReceived;

        public SignalingManager(string serverUrl)
        {
            var uri = new UriBuilder(serverUrl);
            uri.Scheme = uri.Scheme == Uri.UriSchemeHttp ? "ws" : "wss";
            uri.Port = uri.Uri.IsDefaultPort ? -1 : uri.Port;
            _serverUri = uri.Uri;
        }

        public string ProgrammerRtcID { get; private set; } = string.Empty;
        public string MobileAppRtcID { get; private set; } = string.Empty;
        public string WebAppRtcID { get; private set; } = string.Empty;

        public async Task TryConnect()
        {
            // Tears down any earlier connection first, which also clears the stored ids.
            await Disconnect().ConfigureAwait(false);
            _socket = new ClientWebSocket();
            using (var timeout = new CancellationTokenSource(Constants.SocketTimeout))
            {
                await _socket.ConnectAsync(_serverUri, timeout.Token).ConfigureAwait(false);
            }

            _receiving = new CancellationTokenSource();
            // The loop gets this socket and token directly, so it stays bound to this connection
            // after _socket is replaced.
            _ = Task.Run(() => ReceiveLoop(_socket, _receiving.Token));
        }

        public async Task Disconnect()
        {
            var socket = _socket;
            // Cleared first, so sends issued during the close fail at once.
            _socket = null;
            // Cancelled before closing, so the loop exits through cancellation and raises no
            // disconnection event.
            _receiving?.Cancel();
            if (socket != null && socket.State == WebSocketState.Open)
            {
                try
                {
                    await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None).ConfigureAwait(false);
                }
                catch (WebSocketException e)
                {
                    LogManager.InternalLogger.Warn("SignalingManager: closing the socket failed", e);
                }
            }

            socket?.Dispose();
            ProgrammerRtcID = MobileAppRtcID = WebAppRtcID = string.Empty;
        }

        /// <summary>
        /// The peer id is sent as the room name.
        /// </summary>
        public Task SendRoomJoin(string peerID)
            => Send("roomJoin", new MainRoomJoin { roomJoin = new MainRoomJoin.RoomJoin { temporaryUsername = new MainRoomJoin.Testuser { roomName = peerID } } });

        public async Task SendLocalOffer(string offer, CancellationToken cancellationToken = default)
        {
            // Unlike the other sends, a failure here throws.
            if (!await Send("offer", new SendLocalOfferAnswer { type = "offer", sdp = offer }, cancellationToken).ConfigureAwait(false))
            {
                throw new TelririaProgrammerException("Unable to send the local offer to the signaling server.");
            }
        }

        public Task<bool> UpdateICECandidate(Candidate candidate) => Send("candidate", candidate);

        public Task<bool> SendMessage(JsonElement message) => Send("message", message);

        private async Task<bool> Send<T>(string method, T data, CancellationToken cancellationToken = default)
        {
            // A local copy, so a concurrent Disconnect that nulls _socket does not change the
            // socket this send uses.
            var socket = _socket;
            if (socket == null || socket.State != WebSocketState.Open)
            {
                LogManager.InternalLogger.ErrorFormat("SignalingManager: not connected, {0} not sent", method);
                return false;
            }

            // The anonymous type's property names give the envelope keys "method" and "data".
            byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(new { method, data });
            using var emit = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The cap covers both the wait for the lock and the send itself.
            emit.CancelAfter(Constants.SocketMaximumEmitDuration);
            await _sendLock.WaitAsync(emit.Token).ConfigureAwait(false);
            try
            {
                await socket.SendAsync(bytes, WebSocketMessageType.Text, true, emit.Token).ConfigureAwait(false);
                return true;
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
            {
                LogManager.InternalLogger.Error($"SignalingManager: sending {method} failed", e);
                return false;
            }
            finally
            {
                _sendLock.Release();
            }
        }

        private async Task ReceiveLoop(ClientWebSocket socket, CancellationToken cancellationToken)
        {
            // A message longer than 8192 bytes arrives over several receives and is joined in the
            // stream.
            var buffer = new byte[8192];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    using var message = new System.IO.MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(buffer, cancellationToken).ConfigureAwait(false);
                        message.Write(buffer, 0, result.Count);
                    }
                    while (!result.EndOfMessage);

                    // A close frame ends the loop, which then reports the disconnection unless it
                    // was cancelled.
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }

                    Dispatch(Encoding.UTF8.GetString(message.ToArray()));
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation only comes from Disconnect, so no event is raised.
                return;
            }
            catch (WebSocketException e)
            {
                LogManager.InternalLogger.Warn("SignalingManager: connection lost", e);
            }

            if (!cancellationToken.IsCancellationRequested)
            {
                onSignalingManagerDisconnected?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Dispatch(string json)
        {
            ReceivedEventArgs<JsonElement> received;
            try
            {
                using var document = JsonDocument.Parse(json);
                // Clone is needed because the document is disposed on leaving this block. A
                // missing "data" gives a default element; a missing or non-string "method" throws
                // and the message is dropped.
                received = new ReceivedEventArgs<JsonElement>(document.RootElement.TryGetProperty("data", out var data) ? data.Clone() : default)
                {
                    MethodName = document.RootElement.GetProperty("method").GetString(),
                    Json = json
                };
            }
            catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException)
            {
                LogManager.InternalLogger.Error("SignalingManager: unreadable message " + json, e);
                return;
            }

            switch (received.MethodName)
            {
                case "auth":
                    var auth = received.Data.Deserialize<AuthResponse>();
                    // A missing id is stored as an empty string.
                    ProgrammerRtcID = auth.otohubrtcid ?? string.Empty;
                    if (auth.iceConfig != null)
                    {
                        onReceiveICEServers?.Invoke(this, auth.iceConfig);
                    }

                    break;
                case "roomPeers":
                    var peers = received.Data.Deserialize<List<RoomPeer>>();
                    // The first peer with role "patient" sets MobileAppRtcID and the first
                    // "doctor" sets WebAppRtcID. A role missing from the list keeps its previous
                    // id, so a list holding only a doctor updates WebAppRtcID alone.
                    MobileAppRtcID = peers.FirstOrDefault(p => p.Role == "patient")?.RTCID ?? MobileAppRtcID;
                    WebAppRtcID = peers.FirstOrDefault(p => p.Role == "doctor")?.RTCID ?? WebAppRtcID;
                    onRoomPeersUpdated?.Invoke(this, peers);
                    break;
                case "answer":
                    onReceiveRemoteAnswer?.Invoke(this, received.Data.Deserialize<Answer>().sdp);
                    break;
                case "candidate":
                    onReceiveICECandidates?.Invoke(this, received.Data.Deserialize<Candidate>());
                    break;
                case "hangup":
                    onReceiveRemoteHangup?.Invoke(this, EventArgs.Empty);
                    break;
                case "callState":
                    onPatientStatusChanged?.Invoke(this, received.Data.Deserialize<CallStateUpdate>().State);
                    break;
                case "message":
                    // Forwarded as raw JSON, without deserializing it.
                    OnA1PMessageReceived?.Invoke(this, received.Data);
                    break;
                default:
                    LogManager.InternalLogger.WarnFormat("SignalingManager: unknown method {0}", received.MethodName);
                    break;
            }
        }
    }
}
