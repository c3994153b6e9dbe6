/*
 * Base of the periodic record: minimum and maximum active orders, plus Try accessors for the
 * stream start counts, which the V1 and V2 layouts name differently.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadWirelessPerformanceLogV1PeriodicBaseFrame : IAfsReadWirelessPerformanceLogV1BaseFrame, IAfsReadWirelessPerformanceLogV1Frame
    {
        byte MinActiveOrders { get; }
        byte MaxActiveOrders { get; }
        bool TryGetNumStreamStartsBroadcast(out byte value);
        bool TryGetNumStreamStarts(out byte value);
    }
}
