// Stand-in for the operating system's access to USB HID devices (enumeration, opening a device
// path, writing output reports and reading input reports), which the SpeedPort programmer SDK uses
// to reach the programmer, a device. It lists the devices that are plugged in to it; with none
// plugged in, no programmer is found. A device answers each report written to it with the reports
// it queues for reading.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HidDevices
{
    public interface IHidDevice
    {
        /// <summary>The path the device is opened by, such as \\?\hid#vid_0000&amp;pid_0000#SERIAL#{class}.</summary>
        string DevicePath { get; }

        void Write(byte[] report);

        /// <summary>The next input report, or null when the device has sent nothing.</summary>
        byte[] Read();
    }

    public static class HidDeviceList
    {
        private static readonly List<IHidDevice> Devices = new List<IHidDevice>();

        public static void PlugIn(IHidDevice device)
        {
            lock (Devices)
            {
                Devices.Add(device);
            }
        }

        public static void Unplug(IHidDevice device)
        {
            lock (Devices)
            {
                Devices.Remove(device);
            }
        }

        public static string[] GetDevicePaths()
        {
            lock (Devices)
            {
                return Devices.Select(device => device.DevicePath).ToArray();
            }
        }

        public static IHidDevice Open(string devicePath)
        {
            lock (Devices)
            {
                return Devices.FirstOrDefault(device => device.DevicePath == devicePath)
                       ?? throw new FileNotFoundException("The device is not plugged in.", devicePath);
            }
        }
    }
}
