/*
 * Immutable record of a remote accessory and the optional device slot it occupies. IsPaired
 * depends only on the accessory being other than None and does not depend on whether a slot index
 * is present.
 */
using PRINOZO.VirtualFitting.Features.Accessories;

namespace ProFit.Application.FittingViews.WirelessConfiguration
{
    public class RemotePairingModel
    {
        public RemotePairingModel(int? deviceSlotIndex, BluetoothRemoteAccessory remote)
        {
            this.DeviceSlotIndex = deviceSlotIndex;
            this.RemoteAccessory = remote;
        }

        public BluetoothRemoteAccessory RemoteAccessory { get; }

        public int? DeviceSlotIndex { get; }

        public bool IsPaired
        {
            get
            {
                return this.RemoteAccessory != BluetoothRemoteAccessory.None;
            }
        }
    }
}
