/*
 * Records a BLE device's fixed label alongside its last-known open flag, GAP state, role, address,
 * MTU and RSSI; role, MTU and RSSI can be set only by this class or a subclass.
 */
using Zenrovio.DALNOREN.NordicBLE.Communication;

namespace Zenrovio.DALNOREN.NordicBLE.BLE
{
    public class BLEDeviceInformation : IBLEDeviceInformation
    {
        public string Label { get; }
        public bool LastKnownOpen { get; set; }
        public GAPStates LastKnownGAPState { get; set; }
        public GAPConnectionRole BLERole { get; protected set; }
        public BLE.GAP.IBLEAddr MACAddress { get; set; }
        public int CurrentMTU { get; protected set; }
        public int LastKnownRSSI { get; protected set; }

        /// <summary>
        /// Leaves every other property at its default, so MACAddress is null and CurrentMTU is 0.
        /// </summary>
        public BLEDeviceInformation(string label)
        {
            Label = label;
        }
        /// <summary>
        /// LastKnownRSSI is not set here and stays 0.
        /// </summary>
        public BLEDeviceInformation(string label, bool lastKnownOpen, GAPStates lastKnownGAPState, GAPConnectionRole lastKnownRole, BLE.GAP.IBLEAddr macAddress, int currentMTU = 23)
        {
            Label = label;
            LastKnownOpen = lastKnownOpen;
            LastKnownGAPState = lastKnownGAPState;
            BLERole = lastKnownRole;
            MACAddress = macAddress;
            CurrentMTU = currentMTU;
        }
    }
}
