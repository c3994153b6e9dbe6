// Stand-in for Windows' device installation functions (SetupAPI and CfgMgr32 of Vanara.PInvoke, not served):
// the present USB devices are read from Linux's sysfs (the folder named by PROFIT_USB_SYSFS, else
// /sys/bus/usb/devices), each folder with idVendor and idProduct files being one device.
using System;
using System.Collections.Generic;
using System.IO;

namespace Vanara.PInvoke
{
    internal static class UsbDeviceTable
    {
        internal static string Root => Environment.GetEnvironmentVariable("PROFIT_USB_SYSFS") ?? "/sys/bus/usb/devices";

        /// <summary>One (device id, instance) pair for each present device, e.g. ("USB\VID_CAFE&amp;PID_4010\1234", "1234").</summary>
        internal static IEnumerable<(string VidPid, string Instance, string Product)> Present()
        {
            if (!Directory.Exists(Root))
                yield break;
            foreach (var dir in Directory.GetDirectories(Root))
            {
                string vid = Read(dir, "idVendor"), pid = Read(dir, "idProduct");
                if (vid == null || pid == null)
                    continue;
                yield return ($"VID_{vid.ToUpperInvariant()}&PID_{pid.ToUpperInvariant()}", Read(dir, "serial") ?? Path.GetFileName(dir), Read(dir, "product"));
            }
        }

        private static string Read(string dir, string file)
        {
            var path = Path.Combine(dir, file);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }
    }
}
