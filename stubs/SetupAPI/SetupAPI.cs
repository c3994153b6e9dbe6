// Stand-in for Vanara.PInvoke.SetupAPI (not served): device interface sets over the USB device table,
// each present device giving one interface of the requested class.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vanara.PInvoke
{
    public static class SetupAPI
    {
        public static readonly Guid GUID_DEVCLASS_USB = new Guid("{36fc9e60-c465-11cf-8056-444553540000}");

        [Flags]
        public enum DIGCF : uint
        {
            DIGCF_DEFAULT = 0x1,
            DIGCF_PRESENT = 0x2,
            DIGCF_ALLCLASSES = 0x4,
            DIGCF_PROFILE = 0x8,
            DIGCF_DEVICEINTERFACE = 0x10,
        }

        public struct SP_DEVICE_INTERFACE_DATA
        {
            public Guid InterfaceClassGuid;
            public uint Flags;
            internal string DevicePath;
        }

        public struct SP_DEVINFO_DATA
        {
            public Guid ClassGuid;
            public uint DevInst;
        }

        /// <summary>A device information set: the device paths present when it was made.</summary>
        public sealed class SafeHDEVINFO : IDisposable
        {
            internal SafeHDEVINFO(Guid classGuid) =>
                Paths = UsbDeviceTable.Present().Select(d => $@"\\?\usb#{d.VidPid.ToLowerInvariant()}#{d.Instance}#{classGuid:B}").ToList();

            internal IReadOnlyList<string> Paths { get; }

            /// <summary>
            /// Frees nothing, unlike the Vanara handle, which destroys the list.
            /// </summary>
            public void Dispose() { }
        }

        /// <summary>
        /// Every present USB device gives a path whatever class GUID is asked, and Enumerator,
        /// hwndParent and Flags are ignored; Windows filters by them.
        /// </summary>
        public static SafeHDEVINFO SetupDiGetClassDevs(in Guid ClassGuid, string Enumerator, HWND hwndParent, DIGCF Flags) => new SafeHDEVINFO(ClassGuid);

        public static IEnumerable<SP_DEVICE_INTERFACE_DATA> SetupDiEnumDeviceInterfaces(SafeHDEVINFO hDevInfo, Guid interfaceClassGuid) =>
            hDevInfo.Paths.Select(p => new SP_DEVICE_INTERFACE_DATA { InterfaceClassGuid = interfaceClassGuid, DevicePath = p });

        public static bool SetupDiGetDeviceInterfaceDetail(SafeHDEVINFO hDevInfo, ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData, out string DevicePath, out SP_DEVINFO_DATA DeviceInfoData)
        {
            DevicePath = DeviceInterfaceData.DevicePath;
            DeviceInfoData = new SP_DEVINFO_DATA { ClassGuid = DeviceInterfaceData.InterfaceClassGuid };
            return DevicePath != null;
        }
    }
}
