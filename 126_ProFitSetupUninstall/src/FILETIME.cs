/*
 * Two 32-bit halves of a Win32 FILETIME, the low half laid out first for interop.
 */
using System.Runtime.InteropServices;

namespace ProFit.Setup.Uninstall
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct FILETIME
    {
        public uint LowDateTime;
        public uint HighDateTime;
    }
}
