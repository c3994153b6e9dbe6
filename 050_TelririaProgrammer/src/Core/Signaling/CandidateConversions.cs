using Telriria.Programmer.Core.Signaling.Model;

namespace Telriria.Programmer.Core.Signaling
{
    /// <summary>ICE candidates as the signaling server carries them and as the WebRTC engine takes them.</summary>
    internal static class CandidateConversions
    {
        public static TelririaProgrammerCoreNative.IceCandidate ToWebRTCCandidate(this Candidate candidate)
            => new TelririaProgrammerCoreNative.IceCandidate { id = candidate.id, label = candidate.label, candidate = candidate.candidate };

        public static Candidate FromWebRTCCandidate(this TelririaProgrammerCoreNative.IceCandidate candidate)
            => new Candidate { type = "candidate", id = candidate.id, label = candidate.label, candidate = candidate.candidate };
    }
}
