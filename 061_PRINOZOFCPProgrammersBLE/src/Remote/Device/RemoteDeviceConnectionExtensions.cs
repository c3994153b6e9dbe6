/*
 * Casts a BLE connection or a general device connection to IRemoteDeviceConnection with the as
 * operator, so each overload returns null instead of throwing when the object lacks that
 * interface.
 */
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Device
{
    public static class RemoteDeviceConnectionExtensions
    {
        public static IRemoteDeviceConnection AsRemoteDeviceConnection(this IBleDeviceConnection deviceConnection)
        {
            return deviceConnection as IRemoteDeviceConnection;
        }

        public static IRemoteDeviceConnection AsRemoteDeviceConnection(this IDeviceConnection deviceConnection)
        {
            return deviceConnection as IRemoteDeviceConnection;
        }
    }
}
