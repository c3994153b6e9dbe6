using System.Runtime.InteropServices;

namespace Windows.Win32.Devices.Usb
{
    /// <summary>
    /// The standard USB configuration descriptor (9 bytes), head of the configuration a device reports.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct USB_CONFIGURATION_DESCRIPTOR
    {
        internal byte bLength;

        internal byte bDescriptorType;

        internal ushort wTotalLength;

        internal byte bNumInterfaces;

        internal byte bConfigurationValue;

        internal byte iConfiguration;

        internal byte bmAttributes;

        internal byte MaxPower;
    }
}
