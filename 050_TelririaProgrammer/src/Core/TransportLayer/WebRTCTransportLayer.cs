/*
 * Carries data to a remote mobile app over WebRTC. A signaling manager exchanges ICE servers, room
 * membership, the SDP offer and answer, and ICE candidates, while a native programmer core holds
 * the peer connection and its data channel. Initialization creates both and routes their callbacks
 * into handlers that write to two shared state holders, WebRTCState and SignalingState.
 * ConnectWithPeerID then waits in a fixed order on those holders (ICE servers, room join, app
 * join, offer, answer, ICE connection, open data channel) and only then marks the layer connected.
 * Binary data goes over the data channel and JSON messages over signaling, and a hangup, a dropped
 * call or lost ICE connectivity triggers Disconnect unless a connection attempt is in progress.
 */
using Telriria.Programmer.Core.Log;
using Telriria.Programmer.Core.Signaling;
using Telriria.Programmer.Core.Signaling.Model;
using Telriria.Programmer.Core.StatisticsCollector;
using Telriria.Programmer.Core.WebRTC;
using TelririaProgrammerCoreNative;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Candidate = Telriria.Programmer.Core.Signaling.Model.Candidate;

namespace Telriria.Programmer.Core.TransportLayer
{
    class WebRTCTransportLayer : ITransportLayer
    {
        /// <summary>
        /// Native core that owns the peer connection. It is created once in InitializeManagers and
        /// kept across connections, because ClosePeerConnection only shuts it down; it is disposed
        /// and set to null only in DestroyProgrammerCore.
        /// </summary>
        private TelririaProgrammerCoreNative.TelririaProgrammerCore ProgrammerCore;
        private ISignalingManager SignalingManager;
        /// <summary>
        /// State written by the native callbacks and polled by the waits in CreatePeerConnection
        /// and ConnectWithPeerID; ResetStateContainers resets it in place instead of replacing it.
        /// </summary>
        private WebRTCSessionState WebRTCState;
        /// <summary>
        /// State written by the signaling handlers (ICE servers, answer, queued candidates, call
        /// state, room peers) and read by the connection waits.
        /// </summary>
        private SignalingSessionState SignalingState;
        private string SignalingServerURL;
        private bool disposedValue;
        /// <summary>
        /// Thread running the last core Shutdown. It is joined before a new peer connection is
        /// built or the core is disposed, so neither overlaps a shutdown still in progress.
        /// </summary>
        private Thread _shutdownThread;

        /// <summary>
        /// Statistics source fed by OnStatisticsAvailableDelegate and polled through the handler
        /// attached in the constructor.
        /// </summary>
        private RtcStatisticsSource _statSource;

        #region RTC machines wrappers

        /// <summary>
        /// Runs the offerer side of the handshake: set ICE servers, create the connection and
        /// offer, wait for the native offer, send it over signaling, wait for the answer, apply it,
        /// then apply queued remote candidates until ICE reports connected.
        /// </summary>
        private async Task CreatePeerConnection(CancellationToken ct)
        {
            try
            {
                LogManager.InternalLogger.Debug("WTL: Creating Peer Connection.");
                // A previous ClosePeerConnection may still be shutting the same core down on its
                // own thread, so this waits for it before reusing the core.
                _shutdownThread?.Join();
                // Set the Ice Servers upon the Programmer Core
                ProgrammerCore.SetIceServers(SignalingState.InternalIceServers);
                // Create the peer connection
                if (!ProgrammerCore.CreatePeerConnection())
                {
                    LogManager.InternalLogger.Error("WTL: PC creation failed!");
                    throw new TelririaProgrammerException("Failed to create Peer Connection!");
                }
                LogManager.InternalLogger.Debug("WTL: Peer Connection created, creating and sending offer.");
                if (!ProgrammerCore.CreateOffer())
                {
                    LogManager.InternalLogger.Error("WTL: Unable to create offer for a connection to remote peer!");
                    throw new TelririaProgrammerException("Unable to create offer for a connection to remote peer!");
                }

                // The offer arrives asynchronously through OnLocalOfferReadyDelegate, which stores
                // it in WebRTCState and so ends the wait below.
                LogManager.InternalLogger.Debug("WTL: Offer for the remote peer requested, sending as soon as it's ready.");
                // We will now wait to receive the local offer by the Programmer Core, and send it to the remote peer
                await TaskExtensions.WaitWhile(() => WebRTCState.IsOnLocalOfferReady(), 40, 2000, ct).ConfigureAwait(false);
                LogManager.InternalLogger.Debug("WTL: Local offer generated, sending to remote peer.");
                LogManager.InternalLogger.TraceFormat("WTL: Local offer generated, sending to remote peer. Offer is: {0}", WebRTCState.LocalOffer);

                // The answer comes back through OnReceiveRemoteAnswer, which fills
                // SignalingState.RemoteAnswer and so ends the next wait.
                await SignalingManager.SendLocalOffer(WebRTCState.LocalOffer, ct).ConfigureAwait(false);
                LogManager.InternalLogger.Debug("WTL: Local offer correctly sent to remote peer.");

                // After sending the local offer, we will now wait to receive the Peer remote answer, and then we will set it to the Programmer Core's Peer Connection
                await TaskExtensions.WaitWhile(() => SignalingState.HasRemoteAnswer(), 40, 5000, ct).ConfigureAwait(false);
                LogManager.InternalLogger.Debug("WTL: Remote answer received, now setting it on lower layer.");
                // The answer has to be applied before any remote candidate is added, which is why
                // candidates that arrive earlier are queued instead of set.
                if (!ProgrammerCore.SetRemoteDescription(SignalingState.RemoteAnswer))
                {
                    LogManager.InternalLogger.ErrorFormat("WTL: error, cannot set remote description with answer {0}.", SignalingState.RemoteAnswer);
                    throw new TelririaProgrammerException("Unable to set remote description!");
                }

                // Once the remote answer is added, start loading scheduled candidates if any, then wait for opening of the data channels
                LogManager.InternalLogger.Debug("WTL: Remote answer set, now waiting for reception of all candidates.");
                #region Try add candidates function
                // Try to set the candidates immediately, and then in a loop if some candidates are still missing
                Action tryAddCandidates = new Action(() =>
                {
                    // The same lock guards the Add in OnReceiveRemoteICECandidates, which runs on
                    // signaling callbacks while this loop drains the list.
                    lock (SignalingState.ScheduledCandidates)
                    {
                        // Walks from the end so that RemoveAt does not shift items not yet
                        // visited; with three queued candidates it handles index 2, then 1, then
                        // 0.
                        for (int i = SignalingState.ScheduledCandidates.Count - 1; i >= 0; i--)
                        {
                            Candidate c = SignalingState.ScheduledCandidates[i];
                            LogManager.InternalLogger.DebugFormat("WTL: Adding candidate: {0}", c);
                            if (!ProgrammerCore.SetRemoteIceCandidate(c.ToWebRTCCandidate()))
                            {
                                LogManager.InternalLogger.ErrorFormat("WTL: Unable to set candidate: {0}", c);
                            }
                            // Each candidate is removed whether or not the core accepted it, so a
                            // rejected candidate is logged once and never tried again.
                            SignalingState.ScheduledCandidates.RemoveAt(i);
                        }
                    }
                });
                #endregion
                // Also try to load the scheduled candidates immediately after the WaitWhile check ends
                tryAddCandidates();
                // tryAddCandidates is passed in so candidates that arrive during the wait are also
                // applied; unlike the earlier waits this one gets no cancellation token.
                await TaskExtensions.WaitWhile(() => WebRTCState.IsICEConnected, tryAddCandidates, 200, 10000).ConfigureAwait(false);
                LogManager.InternalLogger.Debug("WTL: Connection to remote Peer correctly opened and DC running.");
            }
            catch (Exception)
            {
                // Any failure shuts the peer connection down before rethrowing, so the caller in
                // ConnectWithPeerID only has to close signaling.
                ClosePeerConnection();
                throw;
            }
        }

        /// <summary>
        /// Shuts the core's peer connection down on a new thread and records that thread in
        /// _shutdownThread; the core object itself stays in place for the next connection.
        /// </summary>
        private void ClosePeerConnection()
        {
            if (ProgrammerCore is null)
            {
                LogManager.InternalLogger.Warn("WTL: Programmer Core's Peer Connection is already closed.");
                return;
            }
            LogManager.InternalLogger.Debug("WTL: Closing Programmer Core's Peer Connection.");
            // The thread captures this local, so it shuts down the instance current at this moment
            // even if the field changes later.
            var core = ProgrammerCore;
            Thread thr = new Thread(() =>
            {
                core.Shutdown();
            });
            _shutdownThread = thr;
            thr.Start();
            LogManager.InternalLogger.Debug("WTL: Programmer Core's PC correctly closed.");
        }

        /// <summary>
        /// Waits for any pending shutdown, then disposes the core and clears the field, so
        /// InitializeManagers will build a new one.
        /// </summary>
        private void DestroyProgrammerCore()
        {
            if (ProgrammerCore is null)
            {
                LogManager.InternalLogger.Warn("WTL: Programmer Core's Peer Connection is already void.");
                return;
            }
            _shutdownThread?.Join();
            ProgrammerCore.Dispose();
            ProgrammerCore = null;
        }

        #endregion

        #region Native library Delegates

        /// <summary>
        /// Called by the native core once CreateOffer has produced the SDP; storing it ends the
        /// offer wait in CreatePeerConnection.
        /// </summary>
        private void OnLocalOfferReadyDelegate(string localOffer)
        {
            LogManager.InternalLogger.TraceFormat("WTL: Local offer ready: {0}", localOffer);
            if (WebRTCState is null)
                return; // State changed in the meantime
            WebRTCState.LocalOffer = localOffer;
        }

        /// <summary>
        /// Called by the native core for each local candidate; it is forwarded to the remote peer
        /// through the signaling manager.
        /// </summary>
        private void OnLocalCandidatesGeneratedDelegate(IceCandidate candidate)
        {
            try
            {
                LogManager.InternalLogger.TraceFormat("WTL: Local candidates generated with label: {0}. Transferring to remote peer", candidate.label);
                // The send runs on a pool thread, so the native callback returns without waiting
                // on signaling; a failed send is only logged.
                Task.Run(async () =>
                {
                    if (!await SignalingManager.UpdateICECandidate(candidate.FromWebRTCCandidate()).ConfigureAwait(false))
                    {
                        LogManager.InternalLogger.ErrorFormat("WTL: Cannot send ICE Candidate to remote peer.");
                    }
                });
            }
            catch (Exception ex)
            {
                LogManager.InternalLogger.Error("WTL: Unhandled exception transferring candidates to remote peer: ", ex);
            }
        }

        /// <summary>
        /// The stored flag is what ConnectWithPeerID waits on after CreatePeerConnection before it
        /// sets IsConnected.
        /// </summary>
        private void OnDataChannelStateChangeDelegate(bool dcState)
        {
            LogManager.InternalLogger.DebugFormat("WTL: New Data Channel state is {0}", dcState ? "opened" : "closed");
            if (WebRTCState is null)
                return; // State changed in the meantime
            WebRTCState.IsDataChannelOpened = dcState;
        }

        /// <summary>
        /// Passes each data channel payload to OnReceiveDataEvent subscribers; an exception from a
        /// subscriber is logged here instead of reaching the native caller.
        /// </summary>
        private void OnDataChannelMessageDelegate(byte[] data)
        {
            try
            {
                LogManager.InternalLogger.DebugFormat("WTL: New Data Channel message received with length of {0} bytes.", data.Length);
                if (OnReceiveDataEvent is null)
                {
                    LogManager.InternalLogger.Error("WTL: No DataChannel receive event registered!");
                    return;
                }
                OnReceiveDataEvent(this, new TLDataEvent() { Data = data });
            }
            catch (Exception ex)
            {
                LogManager.InternalLogger.Error("WTL: Unhandled exception invoking OnReceiveData event!", ex);
            }
        }

        /// <summary>
        /// Records the new ICE state first, so that OnUpdatePeerConnectionState and the wait in
        /// CreatePeerConnection read the current value.
        /// </summary>
        private async void OnPeerConnectionStateChangeDelegate(IceState iceState)
        {
            LogManager.InternalLogger.DebugFormat("WTL: New ICE State received: {0}", iceState);
            WebRTCState.SetIceState(iceState);
            await OnUpdatePeerConnectionState().ConfigureAwait(false);
        }

        /// <summary>
        /// End of the statistics path: a poll calls RequestStatistics, and the core answers here
        /// with JSON for the source.
        /// </summary>
        private void OnStatisticsAvailableDelegate(string statisticsJson)
        {
            _statSource.AddStatistics(statisticsJson);
        }

        /// <summary>
        /// Forwards native log lines into the internal logger at the mapped level.
        /// </summary>
        private void OnLogMessageDelegate(LoggingLevel level, string message)
        {
            LogManager.InternalLogger.Log(level.ToInternalLevel(), message);
        }

        #endregion

        #region Connection Events

        /// <summary>
        /// These overrides replace the base events, so subscribers attach here and only this class
        /// raises them.
        /// </summary>
        public override event EventHandler<TLDataEvent> OnReceiveDataEvent;
        public override event EventHandler<JsonElement> OnReceiveMessageEvent;

        #endregion

        #region Connection Attributes
        public override TransportLayerType Type { get; protected set; }
        public override event EventHandler OnDisconnectionEvent;

        public override bool IsConnected { get; set; }
        public override bool Initialized { get; set; }
        #endregion

        #region Signaling Manager Functions
        /// <summary>
        /// Returns the TryConnect task without awaiting it, so the caller observes its completion
        /// and any failure.
        /// </summary>
        private Task ConnectSignalingManager()
        {
            LogManager.InternalLogger.Debug("WTL: Connecting Signaling Manager");
            return SignalingManager.TryConnect();
        }

        /// <summary>
        /// Disconnects but keeps the instance and its handlers, so a later ConnectWithPeerID can
        /// connect the same manager again.
        /// </summary>
        private async Task CloseSignalingManager()
        {
            if (SignalingManager is null)
            {
                LogManager.InternalLogger.Warn("WTL: Signaling Manager Connection is already closed.");
                return;
            }
            LogManager.InternalLogger.Debug("WTL: Disconnecting Signaling Manager");
            await SignalingManager.Disconnect().ConfigureAwait(false);
            LogManager.InternalLogger.Debug("WTL: Signaling Manager disconnection completed");
        }

        /// <summary>
        /// Closes and then forgets the manager; InitializeManagers builds a new one on the next
        /// call.
        /// </summary>
        private async Task DestroySignalingManager()
        {
            if (SignalingManager is null)
            {
                LogManager.InternalLogger.Warn("WTL: Signaling Manager is already void.");
                return;
            }
            await CloseSignalingManager().ConfigureAwait(false);
            SignalingManager = null;
        }
        #endregion

        #region SignalingManager->WebRTC Events
        /// <summary>
        /// Storing the servers ends the ICE server wait in ConnectWithPeerID, and
        /// CreatePeerConnection passes them to the core.
        /// </summary>
        private void OnReceiveICEServers(object sender, AuthResponse.IceConfig e)
        {
            LogManager.InternalLogger.Debug("WTL: Received ICE Servers");
            SignalingState.AddICEServers(e.iceServers);
        }
        /// <summary>
        /// Tracks the call state only once the session is backed by a videocall, and disconnects
        /// when an active call ends.
        /// </summary>
        private async void OnCallStateReceived(object sender, CallState callState)
        {
            LogManager.InternalLogger.DebugFormat("WTL: New call state received: {0}", callState.ToString());
            // NOTE: never confuse WTL-patient-AP VC with AP-doctor-AP VC.

            // Do not modify the flag about a patient-AP-WTL backing VC
            // since the last event seems to recover the status, and this
            // could make a new call from the AP to stop, which is forbidden.

            if (!SignalingState.HasBackingVideocall)
            {
                // Without a backing videocall, only an active state is accepted and it sets the
                // flag; any other state returns early and is not stored.
                if (callState == CallState.active)
                {
                    LogManager.InternalLogger.Info("WTL: Telriria Programmer session is now backed by videocall.");
                    SignalingState.HasBackingVideocall = true;
                }
                else
                {
                    LogManager.InternalLogger.Warn($"WTL: Call state change to \"{callState}\" ignored as the WTL has not backing videocall.");
                    return;
                }
            }

            // Only a move out of active disconnects: a stored active followed by any other state
            // calls OnRemotePeersCallEnded, while a repeated active does nothing here.
            if (SignalingState.CallState == CallState.active && callState != CallState.active)
            {
                LogManager.InternalLogger.Debug("WTL: call between doctor and patient just dropped. Disconnecting Transport layer if connected.");
                await OnRemotePeersCallEnded().ConfigureAwait(false);
            }

            // Stored after any disconnect has finished, so the next event compares against this
            // value.
            SignalingState.CallState = callState;
        }
        /// <summary>
        /// Once ICE is connected a candidate is applied at once; before that it is queued for
        /// tryAddCandidates, which applies the queue only after the remote answer is set.
        /// </summary>
        private void OnReceiveRemoteICECandidates(object sender, Candidate candidate)
        {
            if (WebRTCState.IsICEConnected)
            {
                LogManager.InternalLogger.DebugFormat("WTL: Adding remote ICE Candidate: {0}", candidate);
                if (!ProgrammerCore.SetRemoteIceCandidate(candidate.ToWebRTCCandidate()))
                {
                    LogManager.InternalLogger.ErrorFormat("WTL: Unable to add remote ICE Candidate: {0}", candidate);
                }
            }
            else
            {
                LogManager.InternalLogger.InfoFormat("WTL: New remote candidate received, scheduled for adding. Candidate is: {0}", candidate);
                lock (SignalingState.ScheduledCandidates)
                {
                    SignalingState.ScheduledCandidates.Add(candidate);
                }
            }
        }
        /// <summary>
        /// Storing the answer ends the answer wait in CreatePeerConnection.
        /// </summary>
        private void OnReceiveRemoteAnswer(object sender, string answer)
        {
            LogManager.InternalLogger.Debug("WTL: Received remote SDP answer, saving it.");
            LogManager.InternalLogger.TraceFormat("WTL: Received remote SDP answer:", answer);
            SignalingState.RemoteAnswer = answer;
        }
        /// <summary>
        /// Hangup goes through OnRemoteHangupReceived, which ignores it while a connection attempt
        /// is running.
        /// </summary>
        private async void OnReceiveRemoteHangup(object sender, EventArgs _)
        {
            LogManager.InternalLogger.Debug("WTL: Received remote hangup event. Disconnecting TransportLayer.");
            await OnRemoteHangupReceived().ConfigureAwait(false);
        }
        /// <summary>
        /// Appends the reported peers to the list, so the logged count grows with each update, and
        /// a peer listed twice is counted twice.
        /// </summary>
        private void OnRoomPeersUpdated(object sender, IList<RoomPeer> peers)
        {
            SignalingState.RoomPeers.AddRange(peers);
            LogManager.InternalLogger.Debug($"WTL: Room Peers updated. There are now {SignalingState.RoomPeers.Count} peer(s) in the room.");
        }

        /// <summary>
        /// Only logs; losing signaling does not disconnect the transport layer by itself.
        /// </summary>
        private void OnSignalingManagerDisconnection(object sender, EventArgs e)
        {
            LogManager.InternalLogger.Debug("WTL: Signaling Manager is now offline.");
            OnSignalingDisconnectionReceived();
        }
        /// <summary>
        /// Messages from the signaling manager are passed straight to OnReceiveMessageEvent
        /// subscribers, with this layer as sender.
        /// </summary>
        private void OnReceiveSignalingMessage(object sender, JsonElement e)
        {
            this.OnReceiveMessageEvent?.Invoke(this, e);
        }
        #endregion

        /// <summary>
        /// Derives the signaling URL from the layer type and creates both state holders, since
        /// neither exists yet when ResetStateContainers first runs.
        /// </summary>
        public WebRTCTransportLayer(TransportLayerType type, StatsCollector statsCollector) : base(statsCollector)
        {
            this.Type = type;
            this.SignalingServerURL = TransportLayerUtilities.GetBaseURL(type);
            LogManager.InternalLogger.DebugFormat("WTL: Constructing TransportLayer with Signaling on {0}", this.SignalingServerURL);
            ResetStateContainers();

            _statSource = statsCollector.CreateSource<RtcStatisticsSource>();
            // Each poll asks the core for statistics; the null-conditional call makes polls before
            // initialization or after destruction do nothing.
            _statSource.OnPollStatistics += (_, __) =>
            {
                ProgrammerCore?.RequestStatistics();
            };
        }

        #region Type methods
        /// <summary>
        /// True from the start of ConnectWithPeerID until it succeeds; while it is set, the hangup,
        /// call-ended and ICE-drop handlers skip Disconnect.
        /// </summary>
        private bool IsConnecting = false;

        /// <summary>
        /// Creates each manager only when its field is null, so repeated calls keep existing
        /// instances and do not attach handlers twice.
        /// </summary>
        private void InitializeManagers()
        {
            LogManager.InternalLogger.Debug("WTL: Initializing managers");
            if (SignalingManager is null)
            {
                try
                {
                    LogManager.InternalLogger.Debug("WTL: Initializing Signaling Manager");
                    // Every signaling event is wired to a handler in this class before the manager
                    // is used.
                    SignalingManager = new SignalingManager(SignalingServerURL);
                    SignalingManager.onReceiveICEServers += OnReceiveICEServers;
                    SignalingManager.onPatientStatusChanged += OnCallStateReceived;
                    SignalingManager.onReceiveICECandidates += OnReceiveRemoteICECandidates;
                    SignalingManager.onReceiveRemoteAnswer += OnReceiveRemoteAnswer;
                    SignalingManager.onReceiveRemoteHangup += OnReceiveRemoteHangup;
                    SignalingManager.onRoomPeersUpdated += OnRoomPeersUpdated;
                    SignalingManager.onSignalingManagerDisconnected += OnSignalingManagerDisconnection;
                    SignalingManager.OnA1PMessageReceived += OnReceiveSignalingMessage;
                }
                catch (Exception ex)
                {
                    LogManager.InternalLogger.Error("WTL: Unhandled exception while initializing SignalingManager", ex);
                    throw new TelririaProgrammerException("Unhandled exception while initializing SignalingManager", ex);
                }
            }
            if (ProgrammerCore is null)
            {
                try
                {
                    LogManager.InternalLogger.Debug("WTL: Initializing Telriria Programmer Core");
                    // The core's version is read right away and logged to both loggers; the
                    // callbacks are registered next, before Initialize is called.
                    ProgrammerCore = new TelririaProgrammerCoreNative.TelririaProgrammerCore();
                    String ident = ProgrammerCore.GetVersion();
                    LogManager.InternalLogger.DebugFormat("WTL: Ident: {0}", ident);
                    LogManager.PublicLogger.DebugFormat("AP Core Ident: {0}", ident);
                    // Attaching the Delegates
                    ProgrammerCore.SetOnLocalOfferReadyDelegate(OnLocalOfferReadyDelegate);
                    ProgrammerCore.SetOnLocalCandidatesGeneratedDelegate(OnLocalCandidatesGeneratedDelegate);
                    ProgrammerCore.SetOnDataChannelStateChangeDelegate(OnDataChannelStateChangeDelegate);
                    ProgrammerCore.SetOnDataChannelMessageDelegate(OnDataChannelMessageDelegate);
                    ProgrammerCore.SetOnPeerConnectionStateChangeDelegate(OnPeerConnectionStateChangeDelegate);
                    ProgrammerCore.SetOnStatisticsAvailableDelegate(OnStatisticsAvailableDelegate);
                    ProgrammerCore.SetLoggingCallbackDelegate(OnLogMessageDelegate);
                }
                catch (Exception ex)
                {
                    LogManager.InternalLogger.Error("WTL: Unhandled exception while initializing TelririaProgrammerCore", ex);
                    // If the core cannot be built, the signaling manager created just above is
                    // destroyed too, so no half-built pair remains.
                    DestroySignalingManager().GetAwaiter().GetResult();
                    throw new TelririaProgrammerException("Unhandled exception while initializing TelririaProgrammerCore", ex);
                }
            }
        }

        /// <summary>
        /// The core is destroyed before the signaling manager.
        /// </summary>
        private async Task DestroyManagers()
        {
            DestroyProgrammerCore();
            await DestroySignalingManager().ConfigureAwait(false);
        }

        /// <summary>
        /// Reuses existing holders through Reset and creates them only when absent, so the same
        /// objects, including the candidate list used as a lock, live for the whole instance.
        /// </summary>
        private void ResetStateContainers()
        {
            if (WebRTCState is not null) WebRTCState.Reset(); else WebRTCState = new WebRTCSessionState();
            if (SignalingState is not null) SignalingState.Reset(); else SignalingState = new SignalingSessionState();
        }

        /// <summary>
        /// Initialized comes from the core's Initialize result; a false result or any exception
        /// destroys both managers and is rethrown wrapped.
        /// </summary>
        public override void InitializeTransportLayer()
        {
            try
            {
                InitializeManagers();
                // Verbose native logging is chosen only when trace is enabled on the internal
                // logger; otherwise the info level is used.
                Initialized = ProgrammerCore.Initialize(LogManager.InternalLogger.IsTraceEnabled ? LoggingLevel.eVerbose : LoggingLevel.eInfo);
                if (!Initialized)
                {
                    throw new TelririaProgrammerException("AP Core Initialization method returned false");
                }
            }
            catch (Exception ex)
            {
                LogManager.InternalLogger.Error("WTL: Initialization failed, destroying internal managers.");
                DestroyManagers().Wait();
                throw new TelririaProgrammerException("Telriria Programmer Core initialization failed", ex);
            }
        }

        /// <summary>
        /// Static helper that announces the peer ID together with this machine's name through the
        /// native core and returns its result.
        /// </summary>
        public static bool AdvertisePeer(string peerId)
        {
            string device = Environment.MachineName;
            LogManager.InternalLogger.DebugFormat("WTL: Advertising peer ID {0} on {1}", peerId, device);
            return TelririaProgrammerCore.AdvertisePeer(device, peerId, 57000);
        }

        /// <summary>
        /// Runs the whole connection sequence. A TimeoutException or TaskCanceledException becomes
        /// a TelririaProgrammerException, and signaling is closed on every failure.
        /// </summary>
        public override async Task ConnectWithPeerID(string PeerID, CancellationToken ct = default)
        {
            // Called before the initialization check, and its result is not checked.
            AdvertisePeer(PeerID);
            if (!Initialized)
            {
                LogManager.InternalLogger.Error("WTL: Transport layer not initialized yet.");
                throw new TelririaProgrammerException("WTL: Transport layer not initialized yet.");
            }

            try
            {
                IsConnecting = true;

                LogManager.InternalLogger.DebugFormat("WTL: Connecting with PeerID {0}", PeerID);
                // Clears state left over from any earlier session before the new signaling
                // exchange starts.
                ResetStateContainers();

                await ConnectSignalingManager().ConfigureAwait(false);
                // Ends once OnReceiveICEServers has stored servers, which CreatePeerConnection
                // needs.
                await TaskExtensions.WaitWhile(() => SignalingState.HasReceivedICEServers(), 40, (int)Constants.ICEServersReceptionDelay.TotalMilliseconds, ct).ConfigureAwait(false);

                // The join goes out only after ICE servers arrive; the waits that follow cover
                // this side joining and then the app joining the room.
                await SignalingManager.SendRoomJoin(PeerID).ConfigureAwait(false);
                await TaskExtensions.WaitWhile(() => SignalingState.HasJoinedRoom, 50, 5000, ct).ConfigureAwait(false);
                LogManager.InternalLogger.Debug("WTL: Room join completed, awaiting for application join in room.");

                await TaskExtensions.WaitWhile(() => SignalingState.HasAppJoinedRoom, 500, (int)Constants.RemotePeerJoinDelay.TotalMilliseconds, ct).ConfigureAwait(false);
                LogManager.InternalLogger.Debug("WTL: Application has joined room! Setting up the peer connection.");

                // The mobile app's RTC ID must be known before the peer connection is built; it is
                // also recorded in the session info.
                await TaskExtensions.WaitWhile(() => SignalingManager.MobileAppRtcID != string.Empty, 50, 1000, ct).ConfigureAwait(false);
                LogManager.InternalLogger.Debug("WTL: Mobile app OtohubRTC ID is \"" + SignalingManager.MobileAppRtcID + "\".");

                await Task.Delay(100).ConfigureAwait(false);

                // NOTE: WTL-patient-AP VC is not the same AP-doctor-AP VC.
                // Consider the case where we enter a room with no VC.
                // We should still be able to ask for a VC, and if it comes
                // then setting this going to have further videocall call state
                // handling to be possible.

                SignalingState.HasBackingVideocall = SignalingState.CallState == CallState.active;
                // Taken from the call state at this moment: if the call is already active, later
                // call state changes are tracked; otherwise OnCallStateReceived ignores them until
                // an active state arrives.
                LogManager.InternalLogger.Debug($"WTL: Backing videocall available? {SignalingState.HasBackingVideocall}");

                // An ICE connection alone is not enough; the wait below also needs the data
                // channel open, signalled through OnDataChannelStateChangeDelegate.
                await CreatePeerConnection(ct).ConfigureAwait(false);
                await TaskExtensions.WaitWhile(() => WebRTCState.IsDataChannelOpened, 50, 5000, ct).ConfigureAwait(false);

                IsConnected = true;

                IsConnecting = false;

                // Records the RTC IDs of the three parties, the core version and the layer type
                // for statistics; this runs only after a successful connection.
                this.StatisticsCollector.PrepareSessionInfo(
                    new SessionInfo()
                    {
                        RalvitecRTCID = SignalingManager.ProgrammerRtcID,
                        PatientRTCID = SignalingManager.MobileAppRtcID,
                        DoctorRTCID = SignalingManager.WebAppRtcID,
                        CoreIdentity = ProgrammerCore.GetVersion(),
                        TransportLayerType = Type.ToString()
                    });
            }
            catch (TimeoutException ex)
            {
                // The peer connection was already shut down inside CreatePeerConnection if it
                // failed there, so only signaling is closed here.
                LogManager.InternalLogger.Error("WTL: Connection to PeerID " + PeerID + " failed");
                await CloseSignalingManager().ConfigureAwait(false);
                throw new TelririaProgrammerException("Connection to peer failed because of a timeout during connection.", ex);
            }
            catch (Exception ex)
            {
                LogManager.InternalLogger.Error("WTL: Connection to PeerID " + PeerID + " generated an unexpected exception:", ex);
                await CloseSignalingManager().ConfigureAwait(false);
                // An exact type check: only a TaskCanceledException itself is reported as a
                // timeout, and any other exception is rethrown unchanged.
                if (ex.GetType() == typeof(TaskCanceledException))
                    throw new TelririaProgrammerException("Connection to peer failed because of a timeout during connection.", ex);
                else
                    throw;
            }
        }

        /// <summary>
        /// Does nothing unless the layer is initialized and connected. It shuts the peer connection
        /// down, resets state, raises OnDisconnectionEvent, then closes signaling.
        /// </summary>
        public override async Task Disconnect()
        {
            if (!Initialized)
            {
                LogManager.InternalLogger.Warn("WTL: Transport layer not initialized yet.");
                return;
            }
            if (!IsConnected)
            {
                LogManager.InternalLogger.Warn("WTL: Transport layer is already disconnected.");
                return;
            }

            // Cleared before any teardown, so a second Disconnect triggered by callbacks during
            // shutdown returns at the connected check.
            IsConnected = false;

            LogManager.InternalLogger.Info("WTL: Disconnecting Transport Layer.");
            // Shutdown runs on its own thread and is not awaited here; it is joined before the
            // core is used again or disposed.
            ClosePeerConnection();
            ResetStateContainers();

            // Subscribers are notified before the signaling manager is closed.
            DispatchDisconnectionEvent();
            await CloseSignalingManager().ConfigureAwait(false);
        }

        /// <summary>
        /// JSON messages travel over the signaling connection, not the data channel, but still
        /// require a connected layer.
        /// </summary>
        public override async Task<bool> SendMessage(JsonElement message)
        {
            if (!Initialized)
            {
                LogManager.InternalLogger.Error("WTL: Transport Layer is not initialized!");
                return false;
            }
            if (!IsConnected)
            {
                LogManager.InternalLogger.Error("WTL: Transport Layer is not connected!");
                return false;
            }
            return await SignalingManager.SendMessage(message).ConfigureAwait(false);
        }

        /// <summary>
        /// The native send runs synchronously, and its result is returned as an already completed
        /// task.
        /// </summary>
        public override Task<bool> SendData(byte[] DataToSend)
        {
            if (!Initialized)
            {
                LogManager.InternalLogger.Error("WTL: Transport Layer is not initialized!");
                return Task.FromResult(false);
            }
            if (!IsConnected)
            {
                LogManager.InternalLogger.Error("WTL: Transport Layer is not connected!");
                return Task.FromResult(false);
            }
            return Task.FromResult(ProgrammerCore.SendData(DataToSend));
        }
        #endregion

        #region Specific Events Handlers
        /// <summary>
        /// A hangup during a connection attempt is ignored, so the handshake can continue.
        /// </summary>
        private async Task OnRemoteHangupReceived()
        {
            if (IsConnecting)
            {
                LogManager.InternalLogger.Warn("WTL: Catched disconnection event, but returning because WTL is trying to connect Peer.");
                return; // Do not disconnect
            }
            await this.Disconnect().ConfigureAwait(false);
        }

        /// <summary>
        /// Only logs; the transport layer stays connected.
        /// </summary>
        private void OnSignalingDisconnectionReceived()
        {
            LogManager.InternalLogger.Debug($"WTL: Signaling server offline.");
        }

        private async Task OnRemotePeersCallEnded()
        {
            if (IsConnecting)
            {
                LogManager.InternalLogger.Warn("WTL: Catched disconnection event, but returning because WTL is trying to connect Peer.");
                return; // Do not disconnect
            }
            await this.Disconnect().ConfigureAwait(false);
        }

        /// <summary>
        /// Acts only when ICE is no longer connected, and even then only outside a connection
        /// attempt, when it calls Disconnect.
        /// </summary>
        private async Task OnUpdatePeerConnectionState()
        {
            if (!WebRTCState.IsICEConnected)
            {
                if (IsConnecting)
                {
                    LogManager.InternalLogger.Warn("WTL: Catched disconnection event, but returning because WTL is trying to connect Peer.");
                    return; // Do not disconnect
                }
                LogManager.InternalLogger.Warn("WTL: Peer Connection dropped, disconnecting Transport Layer.");
                await this.Disconnect().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Raised with null event data.
        /// </summary>
        private void DispatchDisconnectionEvent()
        {
            if (OnDisconnectionEvent != null)
                OnDisconnectionEvent(this, null);
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// The signaling manager is destroyed only on an explicit Dispose; the native core is
        /// destroyed on both paths, including from the finalizer. disposedValue makes any later
        /// call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    DestroySignalingManager().Wait();
                }
                DestroyProgrammerCore();
                disposedValue = true;
            }
        }

        /// <summary>
        /// The finalizer path releases only the native core.
        /// </summary>
        ~WebRTCTransportLayer()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(false);
        }

        public override void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            // The finalizer is skipped because Dispose(true) has already released both the core
            // and the signaling manager.
            GC.SuppressFinalize(this);
        }

        #endregion

    }
}
