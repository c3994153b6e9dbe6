/*
 * Holds per-session state for the signaling channel and for the WebRTC connection, and maps native
 * logging levels onto Microsoft.Extensions.Logging levels. SignalingSessionState gathers ICE
 * servers that arrive over signaling and converts them to the native IceServer type. It also
 * tracks call state, room peers, the remote answer and scheduled candidates. WebRTCSessionState
 * tracks the local offer, the data channel flag and the ICE state. Each class's Reset returns it
 * to its initial values.
 */
using static Telriria.Programmer.Core.Signaling.Model.AuthResponse;
using Telriria.Programmer.Core.Signaling.Model;

namespace Telriria.Programmer.Core.WebRTC
{
    internal static class LoggingExtension
    {
        /// <summary>
        /// Verbose maps to Information because the Microsoft enum has no verbose level; any
        /// unlisted value falls back to Debug.
        /// </summary>
        internal static Microsoft.Extensions.Logging.LogLevel ToInternalLevel(this TelririaProgrammerCoreNative.LoggingLevel level) => level switch
        {
            TelririaProgrammerCoreNative.LoggingLevel.None => Microsoft.Extensions.Logging.LogLevel.None,
            TelririaProgrammerCoreNative.LoggingLevel.Error => Microsoft.Extensions.Logging.LogLevel.Error,
            TelririaProgrammerCoreNative.LoggingLevel.Warn => Microsoft.Extensions.Logging.LogLevel.Warning,
            TelririaProgrammerCoreNative.LoggingLevel.Info => Microsoft.Extensions.Logging.LogLevel.Information,
            TelririaProgrammerCoreNative.LoggingLevel.Verbose => Microsoft.Extensions.Logging.LogLevel.Information,
            TelririaProgrammerCoreNative.LoggingLevel.Debug => Microsoft.Extensions.Logging.LogLevel.Debug,
            TelririaProgrammerCoreNative.LoggingLevel.Trace => Microsoft.Extensions.Logging.LogLevel.Trace,
            _ => Microsoft.Extensions.Logging.LogLevel.Debug
        };
    }

    internal class SignalingSessionState
    {
        private List<IceServer>? IceServers { get; set; }

        /// <summary>
        /// Returns false both before any servers are added (null list) and after Reset empties the
        /// list.
        /// </summary>
        internal bool HasReceivedICEServers() => IceServers?.Count > 0;

        /// <summary>
        /// The first call copies the given list, so later changes to the caller's list are not seen
        /// here; later calls append, keeping duplicates.
        /// </summary>
        public void AddICEServers(List<IceServer> servers)
        {
            if (IceServers == null)
            {
                IceServers = new List<IceServer>(servers);
            }
            else
            {
                IceServers.AddRange(servers);
            }
        }

        /// <summary>
        /// Throws if read before AddICEServers or Reset has run, since the list is still null;
        /// after Reset it returns an empty array.
        /// </summary>
        public TelririaProgrammerCoreNative.IceServer[] InternalIceServers => IceServers!.Select(i => new TelririaProgrammerCoreNative.IceServer
        {
            urls = i.urls,
            credential = i.credential,
            username = i.username,
        }).ToArray();

        internal List<Candidate>? ScheduledCandidates { get; set; }
        internal CallState CallState = CallState.noCall;

        internal bool HasBackingVideocall = false;
        /// <summary>
        /// True when at least one peer has role "patient"; with an empty peer list the count is 0,
        /// so false.
        /// </summary>
        public bool HasAppJoinedRoom => RoomPeers?.Count((peer) => peer.Role == "patient") != 0;
        public bool HasJoinedRoom => RoomPeers?.Count((peer) => peer.Role == "programmer") != 0;

        internal List<RoomPeer> RoomPeers = new();
        internal string RemoteAnswer = string.Empty;
        /// <summary>
        /// An empty string means no answer has arrived; Reset puts it back to empty.
        /// </summary>
        internal bool HasRemoteAnswer() => !RemoteAnswer.Equals(string.Empty);

        /// <summary>
        /// Lists are cleared or created rather than set to null, so after Reset InternalIceServers
        /// returns an empty array instead of throwing.
        /// </summary>
        public void Reset()
        {
            RemoteAnswer = "";
            CallState = CallState.noCall;

            RoomPeers.Clear();

            HasBackingVideocall = false;

            if (IceServers != null)
            {
                IceServers.Clear();
            }
            else
            {
                IceServers = new List<IceServer>();
            }

            if (ScheduledCandidates != null)
            {
                ScheduledCandidates.Clear();
            }
            else
            {
                ScheduledCandidates = new List<Candidate>();
            }
        }
    }

    internal class WebRTCSessionState
    {
        internal string LocalOffer = "";
        internal bool IsOnLocalOfferReady()
        {
            return !LocalOffer.Equals("");
        }

        internal bool IsDataChannelOpened = false;

        private TelririaProgrammerCoreNative.IceState IceState = TelririaProgrammerCoreNative.IceState.Closed;
        public void Reset()
        {
            this.IceState = TelririaProgrammerCoreNative.IceState.Closed;
            this.IsDataChannelOpened = false;
            this.LocalOffer = "";
        }

        public void SetIceState(TelririaProgrammerCoreNative.IceState iceState)
        {
            this.IceState = iceState;
        }
        public bool IsICEConnected
        {
            // Both Connected and Completed count as connected; the starting and reset value Closed
            // gives false.
            get => IceState == TelririaProgrammerCoreNative.IceState.Connected || IceState == TelririaProgrammerCoreNative.IceState.Completed;
        }

    }
}
