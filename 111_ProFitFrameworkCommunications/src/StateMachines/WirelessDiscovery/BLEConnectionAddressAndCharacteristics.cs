using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Communications.StateMachines.WirelessDiscovery
{
    /// <summary>
    /// Holds a BLE device address together with a flag saying whether a connection to that address
    /// is valid.
    /// </summary>
    public class BLEConnectionAddressAndCharacteristics
    {
        /// <summary>
        /// Both values are public fields, so callers can change them after construction.
        /// </summary>
        public BLEConnectionAddressAndCharacteristics(DeviceAddress bleAddress, bool bleConnectionStatus)
        {
            BLEAddress = bleAddress;
            IsConnectionValid = bleConnectionStatus;
        }
        /// <summary>
        /// Address in case of BLE
        /// </summary>
        public DeviceAddress BLEAddress;
        /// <summary>
        /// Flag to indicate if Ble Connection is valid for the Address provided.
        /// </summary>
        public bool IsConnectionValid;
    }
}
