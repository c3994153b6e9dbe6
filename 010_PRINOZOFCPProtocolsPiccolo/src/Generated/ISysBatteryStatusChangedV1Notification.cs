using System.Collections.Generic;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the ISysBatteryStatusChangedV1Notification
    /// </summary>
    public interface ISysBatteryStatusChangedV1Notification
    {
        /// <summary>
        /// Voltage
        /// </summary>
        ushort Voltage { get; }

        /// <summary>
        /// Level
        /// </summary>
        byte Level { get; }

        /// <summary>
        /// Converts the response to a byte stream.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
