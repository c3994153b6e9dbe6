using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Base class interface for the following A&F applets:
    ///  - ReadBatteryUsageLogV1
    /// </summary>
    public interface IAfsReadBatteryUsageLogV1TimestampBaseFrame : IAfsReadBatteryUsageLogV1BaseFrame
    {
        /// <summary>
        /// StateOfCharge is one byte per record, so it can hold only 0 to 255.
        /// </summary>
        byte StateOfCharge { get; }
        DateTimeOffset DateTime { get; }
        /// <summary>
        /// TimestampReason is typed by the TimestampReasons enum, which is separate from the
        /// StartupReasons used by startup frames.
        /// </summary>
        TimestampReasons TimestampReason { get; }
        /// <summary>
        /// Interval is a single byte, so any interval it encodes is capped at 255 units.
        /// </summary>
        byte Interval { get; }
    }
}
