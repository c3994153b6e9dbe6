using System;
using System.Text;
using log4net;
using Microsoft.Win32;

namespace ProFit.Setup.InstallProcess
{
    /// <summary>
    /// Finds the package that removes an installed feature, as the uninstaller (126) does: the
    /// feature's install check names a registry key and a value there holding the product code, and
    /// Windows Installer keeps the product's package (LocalPackage).
    /// </summary>
    public static class UninstallItem
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(UninstallItem));

        /// <summary>
        /// The kept package of the product recorded under HKLM\checkPath, value checkItem; empty when
        /// the value or the product is missing.
        /// </summary>
        public static string GetUninstallMSI(string checkPath, string checkItem)
        {
            try
            {
                string productCode;
                using (var hive = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = hive.OpenSubKey(checkPath))
                {
                    productCode = key?.GetValue(checkItem)?.ToString();
                }
                if (string.IsNullOrEmpty(productCode))
                {
                    return string.Empty;
                }

                var length = 1024;
                var package = new StringBuilder(length);
                if (MsiInterop.MsiGetProductInfo(productCode, "LocalPackage", package, ref length) != 0)
                {
                    return string.Empty;
                }
                return package.ToString();
            }
            catch (Exception ex)
            {
                _log.Error("Finding the uninstall package of " + checkItem, ex);
                return string.Empty;
            }
        }
    }
}
