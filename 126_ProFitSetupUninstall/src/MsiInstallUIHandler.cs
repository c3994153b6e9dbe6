/*
 * Callback shape that takes a context pointer, a message type and LPTStr text, and returns an int.
 */
using System.Runtime.InteropServices;

namespace ProFit.Setup.Uninstall
{
    internal delegate int MsiInstallUIHandler(nint context, uint messageType, [MarshalAs(UnmanagedType.LPTStr)] string message);
}
