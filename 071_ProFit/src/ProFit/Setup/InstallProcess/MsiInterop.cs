using System;
using System.Runtime.InteropServices;
using System.Text;
using ProFit.Setup.Uninstall;

namespace ProFit.Setup.InstallProcess
{
    /// <summary>
    /// Windows Installer (msi.dll) calls of the installer. The flag enums and the UI callback are the
    /// uninstaller's (126), compiled in here too.
    /// </summary>
    internal static class MsiInterop
    {
        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern MsiError MsiInstallProduct(string packagePath, string commandLine);

        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern uint MsiEnableLog(MsiInstallLogMode logMode, string logFile, MsiLogAttribute logAttributes);

        /// <summary>
        /// Returns the UI level that was set before.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern MsiInstallUILevel MsiSetInternalUI(MsiInstallUILevel uiLevel, ref IntPtr window);

        /// <summary>
        /// Returns the handler that was set before.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern MsiInstallUIHandler MsiSetExternalUI(MsiInstallUIHandler handler, MsiInstallLogMode filter, IntPtr context);

        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern MsiInstallState MsiQueryProductState(string product);

        /// <summary>
        /// A product's property, e.g. LocalPackage, the package Windows Installer keeps of it; 0 on success.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern uint MsiGetProductInfo(string product, string property, StringBuilder valueBuf, ref int len);
    }
}
