using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Telriria.Programmer.Core.Signaling.Model;

namespace Telriria.Programmer.Core.Signaling
{
    /// <summary>
    /// The programmer's side of the signaling server: joins the peer's room, trades the WebRTC
    /// offer, answer and candidates with the remote application, and relays its call state and
    /// messages.
    /// </summary>
    internal interface ISignalingManager
    {
        event EventHandler<AuthResponse.IceConfig> onReceiveICEServers;
        event EventHandler<CallState> onPatientStatusChanged;
        event EventHandler<Candidate> onReceiveICECandidates;
        event EventHandler<string> onReceiveRemoteAnswer;
        event EventHandler onReceiveRemoteHangup;
        event EventHandler<IList<RoomPeer>> onRoomPeersUpdated;
        event EventHandler onSignalingManagerDisconnected;
        event EventHandler<JsonElement> OnA1PMessageReceived;

        /// <summary>This programmer's id on the signaling server (given on connection).</summary>
        string ProgrammerRtcID { get; }

        /// <summary>The id of the mobile (patient) application in the room, empty until it joins.</summary>
        string MobileAppRtcID { get; }

        /// <summary>The id of the web (doctor) application in the room, empty until it joins.</summary>
        string WebAppRtcID { get; }

        Task TryConnect();

        Task Disconnect();

        Task SendRoomJoin(string peerID);

        Task SendLocalOffer(string offer, CancellationToken cancellationToken = default);

        Task<bool> UpdateICECandidate(Candidate candidate);

        Task<bool> SendMessage(JsonElement message);
    }
}
