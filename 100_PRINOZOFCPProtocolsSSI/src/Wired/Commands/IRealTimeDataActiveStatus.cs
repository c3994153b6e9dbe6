/*
 * Exposes a single read-only flag saying whether real-time data is active.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IRealTimeDataActiveStatus
    {
        bool IsRealTimeDataActive { get; }
    }
}
