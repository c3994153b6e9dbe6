// Stand-in for the first NOAHlink Wireless SDK's programmer enumeration (Nibelung.CPD, not served): the
// first-generation programmer needs that SDK's own USB driver, which this machine lacks, so no programmer is
// enumerated. Only the members its callers use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nibelung.CPD
{
    public sealed class DeviceInfo
    {
        public string DeviceTypeName { get; }

        public string SerialNumber { get; }

        public Version FirmwareVersionNumber { get; }
    }

    public sealed class EnumeratedDevice
    {
        public DeviceInfo DeviceInfo { get; }
    }

    public sealed class DeviceEnumerator : IDisposable
    {
        public IEnumerable<EnumeratedDevice> EnumerateDevices() => Enumerable.Empty<EnumeratedDevice>();

        public void Dispose()
        {
        }
    }

    public sealed class CPDevice : IDisposable
    {
        public CPDevice(EnumeratedDevice device) => DeviceInfo = device.DeviceInfo;

        public DeviceInfo DeviceInfo { get; }

        public void Dispose()
        {
        }
    }
}
