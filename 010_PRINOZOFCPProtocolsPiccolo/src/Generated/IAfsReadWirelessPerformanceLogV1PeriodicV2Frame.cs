
/*
 * Periodic layout V2, which splits stream starts into broadcast and non-broadcast counts and adds
 * the share of time spent streaming.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [GenerateDataProvider(Name = "PeriodicPerformanceV2Frame", Description = "Wireless performance log record.", Source = ".frame.PeriodicV2")]
    public interface IAfsReadWirelessPerformanceLogV1PeriodicV2Frame : IAfsReadWirelessPerformanceLogV1PeriodicBaseFrame, IAfsReadWirelessPerformanceLogV1BaseFrame, IAfsReadWirelessPerformanceLogV1Frame
    {
        [GenerateDataProvider(Name = nameof(NumStreamStartsBroadcast), Description = "Number of times broadcast audio (hearing assistance) stream was set-up.", Type = typeof(byte))]
        byte NumStreamStartsBroadcast { get; }
        [GenerateDataProvider(Name = nameof(NumStreamStartsNonBroadcast), Description = "Number of times non broadcast audio (hearing assistance) stream was set-up.", Type = typeof(byte))]
        byte NumStreamStartsNonBroadcast { get; }
        /// <summary>
        /// This byte runs from 0 to 255, not 0 to 100, so a raw 128 means 128 / 255, about 50.2
        /// percent.
        /// </summary>
        [GenerateDataProvider(Name = nameof(PercentTimeStreaming), Description = "Percentage time streaming (out of 255).", Type = typeof(byte))]
        byte PercentTimeStreaming { get; }
    }
}
