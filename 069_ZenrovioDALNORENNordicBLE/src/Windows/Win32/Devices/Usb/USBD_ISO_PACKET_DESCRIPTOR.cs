using System.Runtime.InteropServices;

namespace Windows.Win32.Devices.Usb
{
    /// <summary>
    /// One packet of an isochronous transfer: where it starts in the buffer, its length and its status.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct USBD_ISO_PACKET_DESCRIPTOR
    {
        internal uint Offset;

        internal uint Length;

        internal int Status;
    }
}
