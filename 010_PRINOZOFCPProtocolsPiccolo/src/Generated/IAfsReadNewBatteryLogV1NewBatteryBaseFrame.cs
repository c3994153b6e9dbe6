/*
 * A new-battery record layout that adds energy consumed as a double.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadNewBatteryLogV1NewBatteryBaseFrame : IAfsReadNewBatteryLogV1BaseFrame, IAfsReadNewBatteryLogV1Frame
    {
        double EnergyConsumed { get; }
    }
}
