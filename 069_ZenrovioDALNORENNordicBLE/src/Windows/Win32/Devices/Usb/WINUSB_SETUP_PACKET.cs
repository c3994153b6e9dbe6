using System.Runtime.InteropServices;

namespace Windows.Win32.Devices.Usb
{
    /// <summary>
    /// The 8-byte setup packet of a control transfer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct WINUSB_SETUP_PACKET
    {
        internal byte RequestType;

        internal byte Request;

        internal ushort Value;

        internal ushort Index;

        internal ushort Length;
    }
}
