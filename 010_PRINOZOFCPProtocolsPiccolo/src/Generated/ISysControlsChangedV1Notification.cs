using System.Collections.Generic;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the ISysControlsChangedV1Notification
    /// </summary>
    public interface ISysControlsChangedV1Notification
    {
        /// <summary>
        /// InhibitNvmUpdate
        /// </summary>
        bool InhibitNvmUpdate { get; }

        /// <summary>
        /// InhibitNvmHealthCheck
        /// </summary>
        bool InhibitNvmHealthCheck { get; }

        /// <summary>
        /// ForceLowBatteryStreamingThreshold
        /// </summary>
        bool ForceLowBatteryStreamingThreshold { get; }

        /// <summary>
        /// Converts the response to a byte stream.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
