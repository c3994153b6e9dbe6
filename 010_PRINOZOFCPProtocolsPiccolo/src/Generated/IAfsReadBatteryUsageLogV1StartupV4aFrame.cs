using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the following A&F applets:
    ///  - ReadBatteryUsageLogV1
    /// </summary>
    public interface IAfsReadBatteryUsageLogV1StartupV4aFrame : IAfsReadBatteryUsageLogV1StartupBaseFrame
    {
        /// <summary>
        /// StateOfCharge is one byte per record, so it can hold only 0 to 255.
        /// </summary>
        byte StateOfCharge { get; }
        /// <summary>
        /// Unlike the V4 frame, the timestamp is already a DateTimeOffset here.
        /// </summary>
        DateTimeOffset DateTime { get; }
        /// <summary>
        /// StartupReason is present only in this variant of the startup frame.
        /// </summary>
        StartupReasons StartupReason { get; }
    }
}
