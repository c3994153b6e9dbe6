using System.Runtime.InteropServices;

namespace Windows.Win32.Devices.Usb
{
    /// <summary>
    /// The standard USB interface descriptor (9 bytes) that WinUSB returns for an interface setting.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct USB_INTERFACE_DESCRIPTOR
    {
        internal byte bLength;

        internal byte bDescriptorType;

        internal byte bInterfaceNumber;

        internal byte bAlternateSetting;

        internal byte bNumEndpoints;

        internal byte bInterfaceClass;

        internal byte bInterfaceSubClass;

        internal byte bInterfaceProtocol;

        internal byte iInterface;
    }
}
