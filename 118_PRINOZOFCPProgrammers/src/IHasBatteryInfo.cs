/*
 * Exposes battery state both as a double level and a byte percent.
 */
namespace PRINOZO.FCP.Programmers
{
    public interface IHasBatteryInfo
    {
        double BatteryLevel { get; }
        byte BatteryPercent { get; }
    }
}
