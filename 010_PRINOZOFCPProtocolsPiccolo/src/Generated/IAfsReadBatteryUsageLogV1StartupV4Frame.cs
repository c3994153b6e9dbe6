namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the following A&F applets:
    ///  - ReadBatteryUsageLogV1
    /// </summary>
    public interface IAfsReadBatteryUsageLogV1StartupV4Frame : IAfsReadBatteryUsageLogV1StartupBaseFrame
    {
        /// <summary>
        /// StateOfCharge is one byte per record, so it can hold only 0 to 255.
        /// </summary>
        byte StateOfCharge { get; }
        /// <summary>
        /// DateTime stays a raw uint in this version, while the V4a frame exposes a DateTimeOffset,
        /// so callers must not treat the two as interchangeable.
        /// </summary>
        uint DateTime { get; }
    }
}
