
/*
 * Startup layout V2, with broadcast and non-broadcast stream start counts and the share of time
 * spent streaming. It matches the periodic V2 fields, but on the startup base.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [GenerateDataProvider(Name = "StartupPerformanceV2Frame", Description = "Wireless performance log record.", Source = ".frame.StartupV2")]
    public interface IAfsReadWirelessPerformanceLogV1StartupV2Frame : IAfsReadWirelessPerformanceLogV1StartupBaseFrame, IAfsReadWirelessPerformanceLogV1BaseFrame, IAfsReadWirelessPerformanceLogV1Frame
    {
        [GenerateDataProvider(Name = nameof(NumStreamStartsBroadcast), Description = "Number of times broadcast audio (hearing assistance) stream was set-up.", Type = typeof(byte))]
        byte NumStreamStartsBroadcast { get; }
        [GenerateDataProvider(Name = nameof(NumStreamStartsNonBroadcast), Description = "Number of times non broadcast audio (hearing assistance) stream was set-up.", Type = typeof(byte))]
        byte NumStreamStartsNonBroadcast { get; }
        /// <summary>
        /// This uses the same 0 to 255 scale: a raw 51 is 51 / 255, or 20 percent.
        /// </summary>
        [GenerateDataProvider(Name = nameof(PercentTimeStreaming), Description = "Percentage time streaming (out of 255).", Type = typeof(byte))]
        byte PercentTimeStreaming { get; }
    }
}
