/*
 * Exposes a signal strength reading as a read-only integer property.
 */
namespace PRINOZO.FCP.Programmers
{
    public interface IHasSignalStrength
    {
        int SignalStrength { get; }
    }
}
