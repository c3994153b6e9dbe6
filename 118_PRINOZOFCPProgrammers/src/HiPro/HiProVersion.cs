using System;
using System.Globalization;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.FCP.Programmers.HiPro
{
    /// <summary>
    /// Represents version info for a HiPro device.
    /// </summary>
    /// <remarks>Serializable</remarks>
    [YAXSerializableType()]
    public class HiProVersion
    {
        /// <summary>
        /// Name of the device
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Version of the device.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Serial number of the device
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Version of the DLL.
        /// </summary>
        public string DllVersion { get; set; }

        /// <summary>
        /// Version of the device monitor
        /// </summary>
        public string MonitorVersion { get; set; }

        /// <summary>
        /// Does this device support High Speed packets above 900KHz?
        /// </summary>
        public bool SupportsHighSpeed { get; set; }

        /// <summary>
        /// COM port of the device?
        /// </summary>
        public string ComPort { get; set; }

        /// <summary>
        /// Is the device a USB device or serial?
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = true)]
        public bool IsUsb { get; set; }


        /// <inheritdoc/>
        public override string ToString()
        {
            // The opening "{{" is an escaped brace and no closing brace is written; the COM port,
            // USB flag and monitor version are left out.
            return string.Format(CultureInfo.InvariantCulture, "{{Name: {0}, Serial Number: {1}, Version: {2}, DLL Version: {3}, Supports High Speed: {4}",
                Name, SerialNumber, Version, DllVersion, SupportsHighSpeed);
        }
    }
}
