namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Field set of this record kind; it adds no fields to the group's base frame.
    /// </summary>
    public interface IAfsReadNewBatteryLogV1DefaultBaseFrame : IAfsReadNewBatteryLogV1BaseFrame
    {
    }
}
