
/*
 * Startup layout V1, which holds one stream start count where V2 holds separate broadcast and
 * non-broadcast counts. Its Source path is the Startup frame.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [GenerateDataProvider(Name = "StartupPerformanceFrame", Description = "Wireless performance log record.", Source = ".frame.Startup")]
    public interface IAfsReadWirelessPerformanceLogV1StartupFrame : IAfsReadWirelessPerformanceLogV1StartupBaseFrame, IAfsReadWirelessPerformanceLogV1BaseFrame, IAfsReadWirelessPerformanceLogV1Frame
    {
        [GenerateDataProvider(Name = nameof(NumStreamStarts), Description = "Number of hearing aid audio stream setups.", Type = typeof(byte))]
        byte NumStreamStarts { get; }
    }
}
