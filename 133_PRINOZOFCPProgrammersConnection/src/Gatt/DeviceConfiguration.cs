using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// Provides the type of Cros device identified by the Device Configuration GATT characteristic.
    /// </summary>
    /// <param name="CrosDeviceType">Identifies whether the device configuration is either the transmitter, receiver, or unidentified.</param>
    /// <param name="IsProgrammableOnlyWirelessDevice">Indicates whether this device is configured as a programmable only (i.e. body-worn controls don't work) wireless device.</param>
    public record DeviceConfiguration(CrosDeviceType CrosDeviceType, bool IsProgrammableOnlyWirelessDevice);
}
