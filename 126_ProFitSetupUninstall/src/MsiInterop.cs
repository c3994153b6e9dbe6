using System.Runtime.InteropServices;

namespace ProFit.Setup.Uninstall
{
    /// <summary>
    /// Windows Installer (msi.dll) calls of the uninstaller.
    /// </summary>
    internal static class MsiInterop
    {
        /// <summary>
        /// Installs, repairs or removes (REMOVE=ALL) the product of a package; 0 on success, else a
        /// Windows Installer error code.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern uint MsiInstallProduct(string packagePath, string commandLine);
    }
}
