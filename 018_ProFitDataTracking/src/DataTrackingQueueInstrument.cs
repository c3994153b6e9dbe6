/*
 * Holds queued XML together with a fitting start flag and a left side flag.
 */
using System.Collections.Concurrent;

namespace ProFit.DataTracking
{
    internal struct DataTrackingQueueInstrument
    {
        public string XML;
        public bool IsFittingStart;
        public bool IsLeftSide;
    }
}
