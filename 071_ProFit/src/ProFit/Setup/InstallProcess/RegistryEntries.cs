using System;
using log4net;
using Microsoft.Win32;

namespace ProFit.Setup.InstallProcess
{
    /// <summary>
    /// Writes the registry keys and values an install step lists under RegistryEntries, after the step
    /// ran. Root names a hive as Windows writes it (HKEY_LOCAL_MACHINE) or short (HKLM); the 64-bit view
    /// is used, as everywhere in the installer.
    /// </summary>
    public class RegistryEntries
    {
        private const string ProductKey = "SOFTWARE\\Zenrovio\\ProFit";

        private readonly ILog _log = LogManager.GetLogger(typeof(RegistryEntries));

        /// <summary>
        /// Creates or removes each listed key, then sets each listed value; false when any fails.
        /// </summary>
        public bool RunRegistryKeys(InstallItem item)
        {
            try
            {
                foreach (var entry in item.RegistryKeys)
                {
                    _log.Info(entry.ToString());
                    using (var hive = OpenHive(entry.Root))
                    {
                        if (entry.Remove)
                        {
                            hive.DeleteSubKeyTree(entry.Key, false);
                        }
                        else
                        {
                            hive.CreateSubKey(entry.Key)?.Dispose();
                        }
                    }
                }

                foreach (var entry in item.RegistryValues)
                {
                    _log.Info(entry.ToString());
                    using (var hive = OpenHive(entry.Root))
                    using (var key = hive.CreateSubKey(entry.Key))
                    {
                        key.SetValue(entry.Name, entry.Value, entry.ValueKind);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.Error("Registry entries of " + item.SetupName, ex);
                return false;
            }
        }

        /// <summary>
        /// Sets a string value under the product's key.
        /// </summary>
        public void WriteKey(string name, string value)
        {
            using (var hive = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var key = hive.CreateSubKey(ProductKey))
            {
                key.SetValue(name, value, RegistryValueKind.String);
            }
        }

        private static Microsoft.Win32.RegistryKey OpenHive(string root)
        {
            RegistryHive hive;
            switch (root.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    hive = RegistryHive.LocalMachine;
                    break;
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    hive = RegistryHive.CurrentUser;
                    break;
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    hive = RegistryHive.ClassesRoot;
                    break;
                case "HKEY_USERS":
                case "HKU":
                    hive = RegistryHive.Users;
                    break;
                default:
                    throw new ArgumentException("Unknown registry root: " + root, nameof(root));
            }
            return Microsoft.Win32.RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
        }
    }
}
