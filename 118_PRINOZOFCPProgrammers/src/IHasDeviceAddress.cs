using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// Exposes the address of a target device.
    /// </summary>
    public interface IHasDeviceAddress
    {
        /// <summary>
        /// The address of a target physical device
        /// </summary>
        DeviceAddress DeviceAddress { get; }
    }
}
