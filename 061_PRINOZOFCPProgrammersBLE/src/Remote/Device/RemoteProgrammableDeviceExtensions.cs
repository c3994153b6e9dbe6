/*
 * Casts a programmable device to IRemoteProgrammableDevice with as, returning null when the device
 * does not implement that interface.
 */
namespace PRINOZO.FCP.Programmers.BLE.Remote.Device
{
    public static class RemoteProgrammableDeviceExtensions
    {
        public static IRemoteProgrammableDevice AsRemoteProgrammableDevice(this IProgrammableDevice programmableDevice)
        {
            return programmableDevice as IRemoteProgrammableDevice;
        }
    }
}
