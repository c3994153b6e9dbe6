/*
 * Base of the startup record: a side byte, plus Try accessors for the stream start counts of the
 * V1 and V2 layouts.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadWirelessPerformanceLogV1StartupBaseFrame : IAfsReadWirelessPerformanceLogV1BaseFrame, IAfsReadWirelessPerformanceLogV1Frame
    {
        byte Side { get; }
        bool TryGetNumStreamStartsBroadcast(out byte value);
        bool TryGetNumStreamStarts(out byte value);
    }
}
