/*
 * Holds one RTC statistics snapshot as four lists and renders it as tab-indented text for
 * GetUserReadableStats. DumpActiveIcePair reports the first pair that is both nominated and
 * writable, together with its local and remote candidates found by id. DumpDatachannelStatistics
 * writes one block per data channel. Both methods return an empty string when they have nothing to
 * report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Telriria.Programmer.Core.StatisticsCollector
{
    internal sealed class SessionStatistics
    {
        public List<DataChannelStats> DataChannelStats { get; set; }
        public List<ICECandidatePairStats> IceCandidatePairStats { get; set; }
        public List<ICECandidateStats> LocalIceCandidatesStats { get; set; }
        public List<ICECandidateStats> RemoteIceCandidatesStats { get; set; }

        public string DumpDatachannelStatistics()
        {
            var output = new StringBuilder();

            // A null or empty list gives an empty string, so the joined summary holds just the ICE
            // part.
            if (DataChannelStats == null || DataChannelStats.Count() == 0)
                return output.ToString();

            foreach (var dataChannel in DataChannelStats)
            {
                output.Append($"Data channel statistics\n" +
                              $"\tTimestamp: {dataChannel.Timestamp}\n" +
                              $"\tState:\t{dataChannel.State}\n" +
                              $"\tTotal bytes:\t{dataChannel.BytesSent} Sent\t{dataChannel.BytesReceived} Received\n" +
                              $"\tTotal messages:\t{dataChannel.MessagesSent} Sent\t{dataChannel.MessagesReceived} Received\n");
            }

            return output.ToString();
        }

        public string DumpActiveIcePair()
        {
            if (IceCandidatePairStats == null)
                return string.Empty;

            // A pair is reported only when it is both nominated and writable; a nominated pair
            // that is not writable is skipped.
            var nominatedCandidates = IceCandidatePairStats.Where(p => p.Nominated && p.Writable).ToList();
            if (nominatedCandidates.Count == 0)
                return string.Empty;

            // Several matching pairs only cause a console warning; the first in list order is the
            // one printed.
            if(nominatedCandidates.Count > 1)
                Console.WriteLine("More than 1 nominated ICE Pair!");

            var nominatedCandidate = nominatedCandidates.First();
            var localCandidateId = nominatedCandidate.LocalCandidateId;
            var remoteCandidateId = nominatedCandidate.RemoteCandidateId;

            // Each candidate is found by exact Id match in its own list; the first match wins.
            var localCandidate = LocalIceCandidatesStats.FirstOrDefault(c => c.Id == localCandidateId);
            var remoteCandidate = RemoteIceCandidatesStats.FirstOrDefault(c => c.Id == remoteCandidateId);

            // If either end of the pair cannot be found, the whole ICE section is left out rather
            // than printed in part.
            if (localCandidate == null || remoteCandidate == null)
                return string.Empty;

            // Bitrates are printed as the doubles they were parsed as, and the local and remote
            // candidates each get one line of the form "Ip:Port (Protocol) CandidateType".
            var output = "Nominated ICE Pair statistics\n" +
                         $"\tState:{nominatedCandidate.State}\n" +
                         $"\tBitrate:\t {nominatedCandidate.AvailableIncomingBitrate} b/s Incoming\t{nominatedCandidate.AvailableOutgoingBitrate} b/s Outgoing\n" +
                         $"\tLocal Candidate ID: {nominatedCandidate.LocalCandidateId}\n" +
                         $"\tRemote Candidate ID: {nominatedCandidate.RemoteCandidateId}\n" +
                         $"\tRequests:\t{nominatedCandidate.RequestsReceived} Received\t{nominatedCandidate.RequestsSent} Sent\n" +
                         $"\tResponses:\t{nominatedCandidate.ResponsesReceived} Received\t{nominatedCandidate.ResponsesSent} Sent\n" +
                         $"Local candidate:\n" +
                         $"\tNetwork type: {localCandidate.NetworkType}\t{localCandidate.Ip}:{localCandidate.Port} ({localCandidate.Protocol}) {localCandidate.CandidateType}\n" +
                         $"Remote candidate:\n" +
                         $"\tNetwork type: {remoteCandidate.NetworkType}\t{remoteCandidate.Ip}:{remoteCandidate.Port} ({remoteCandidate.Protocol}) {remoteCandidate.CandidateType}\n";

            return output;
        }
    }
}
