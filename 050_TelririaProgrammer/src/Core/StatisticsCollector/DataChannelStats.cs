/*
 * Holds one data channel's state and message and byte counters, read from RTC statistics JSON with
 * a microsecond Timestamp.
 */
using System;

namespace Telriria.Programmer.Core.StatisticsCollector
{
    internal sealed class DataChannelStats
    {
        public DateTime Timestamp { get; set; }
        public string State { get; set; }
        public int MessagesSent { get; set; }
        public int MessagesReceived { get; set; }
        public int BytesSent { get; set; }
        public int BytesReceived { get; set; }
    }
}
