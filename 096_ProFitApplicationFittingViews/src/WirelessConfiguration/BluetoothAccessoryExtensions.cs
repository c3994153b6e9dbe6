/*
 * Extension methods that treat a null Bluetooth streaming or remote accessory the same as one
 * whose accessory value is None, so callers can test for absence with a single call.
 */
using PRINOZO.VirtualFitting.Features.Accessories;

namespace ProFit.Application.FittingViews.WirelessConfiguration
{
    public static class BluetoothAccessoryExtensions
    {
        public static bool IsNullOrNone(this IBluetoothStreamingAccessory accessory)
        {
            return accessory == null || accessory.StreamingAccessory ==  StreamingAccessory.None;
        }

        public static bool IsNullOrNone(this IBluetoothRemoteAccessory accessory)
        {
            if (accessory == null)
            {
                return true;
            }
            else
            {
                return accessory.BluetoothRemoteAccessory == BluetoothRemoteAccessory.None;
            }
        }
    }
}
