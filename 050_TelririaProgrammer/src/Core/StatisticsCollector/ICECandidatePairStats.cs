/*
 * Holds counters and available bitrates for one ICE candidate pair, read from RTC statistics JSON.
 * The session summary prints only pairs that are both Nominated and Writable, and resolves
 * LocalCandidateId and RemoteCandidateId by matching them to candidate Id values.
 */
using System;

namespace Telriria.Programmer.Core.StatisticsCollector
{
    internal sealed class ICECandidatePairStats
    {
        public DateTime Timestamp { get; set; }
        public string Id { get; set; }
        public string State { get; set; }
        public bool Nominated { get; set; }
        public bool Writable { get; set; }
        public double AvailableOutgoingBitrate { get; set; }
        public double AvailableIncomingBitrate { get; set; }
        public string LocalCandidateId { get; set; }
        public string RemoteCandidateId { get; set; }
        public int MessagesSent { get; set; }
        public int MessagesReceived { get; set; }
        public int RequestsSent { get; set; }
        public int RequestsReceived { get; set; }
        public int ResponsesSent { get; set; }
        public int ResponsesReceived { get; set; }
    }
}
