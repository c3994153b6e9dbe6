
/*
 * Periodic layout V1, which holds a single stream start count instead of separate broadcast and
 * non-broadcast counts. The attribute links it to the data provider's Periodic source.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [GenerateDataProvider(Name = "PeriodicPerformanceFrame", Description = "Wireless performance log record.", Source = ".frame.Periodic")]
    public interface IAfsReadWirelessPerformanceLogV1PeriodicFrame : IAfsReadWirelessPerformanceLogV1PeriodicBaseFrame, IAfsReadWirelessPerformanceLogV1BaseFrame, IAfsReadWirelessPerformanceLogV1Frame
    {
        [GenerateDataProvider(Name = nameof(NumStreamStarts), Description = "Number of hearing aid audio stream setups.", Type = typeof(byte))]
        byte NumStreamStarts { get; }
    }
}
