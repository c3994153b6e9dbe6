/*
 * Describes one local or remote ICE candidate, matched by Id against a candidate pair's candidate
 * ids.
 */
namespace Telriria.Programmer.Core.StatisticsCollector
{
    internal sealed class ICECandidateStats
    {
        public string Id { get; set; }
        public string NetworkType { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        public string Protocol { get; set; }
        public string CandidateType { get; set; }
    }
}
