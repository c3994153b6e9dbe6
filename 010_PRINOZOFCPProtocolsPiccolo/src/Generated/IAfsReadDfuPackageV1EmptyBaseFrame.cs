namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Field set of this record kind; it adds no fields to the group's base frame.
    /// </summary>
    public interface IAfsReadDfuPackageV1EmptyBaseFrame : IAfsReadDfuPackageV1BaseFrame
    {
    }
}
