/*
 * Reports whether the installed host client's version allows remote programming, by reading a
 * 32-bit registry flag and then asking a module API wrapper for a dotted version string. The
 * singleton Instance is created on first access. Each read of SupportsRemoteProgrammingIntegration
 * rechecks the registry, builds a fresh wrapper, reads the version and disposes the wrapper again.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace ProFit.OfficeSystem.Noah4.Cloud
{
    public class CloudAppNoah4Root: Interfaces.ICloudAppOfficeSystemRoot
    {
        /// <summary>
        /// Backing field for Instance; it stays null until the first read and is then reused for
        /// the life of the process.
        /// </summary>
        private static CloudAppNoah4Root _instance;

        public static CloudAppNoah4Root Instance
        {
            get 
            {
                if(_instance == null)
                {
                    _instance = new CloudAppNoah4Root();
                }

                return _instance; 
            }
        }

        public bool SupportsRemoteProgrammingIntegration
        {
            get
            {
                // Version can be null, and the null-conditional operators then make the check fail
                // and return false; "4.3.1", for example, splits into three parts.
                var versionInformation = Version?.Split('.');
                if(versionInformation?.Length == 3)
                {
                    int.TryParse(versionInformation[0], NumberStyles.Integer, CultureInfo.CurrentCulture, out int fileMajor);
                    // A minor part that fails to parse leaves fileMinor at 0, which gives false.
                    int.TryParse(versionInformation[1], NumberStyles.Integer, CultureInfo.CurrentCulture, out int fileMinor);
                    return fileMinor >= 3; //anything Noah 4.3 or greater supports remote programming
                }
                return false;
            }
        }
        /// <summary>
        /// Picks the real wrapper only when the registry flag is set. The wrapper is built with no
        /// callback handler because it only reads the version and is never connected, and it is
        /// disposed right after the read.
        /// </summary>
        private string Version
        {
            get
            {
                IModuleAPI api;
                if (IsNoah4Installed())
                {
                    api = new HimsaModuleAPIWrapper(null);
                }
                else
                {
                    api = new NullModuleAPIWrapper();
                }

                string version = api.GetVersion();
                api.Dispose();

                return version;
            }
        }

        /// <summary>
        /// True only when the value exists and casts to a nonzero int.
        /// </summary>
        private static bool IsNoah4Installed()
        {
            var value = Get32BitRegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\HIMSA\Installationinfo\Noah\v4", "Installed");
            if (value != null && (int)value != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens the base key in the 32-bit registry view and the subkey read-only. It returns null
        /// when either the subkey or the named value is absent, and the subkey is disposed by the
        /// using block.
        /// </summary>
        private static object Get32BitRegistryValue(RegistryHive rootKey, string keyName, string valueName)
        {
            object value = null;
            using (var key = RegistryKey.OpenBaseKey(rootKey, RegistryView.Registry32).OpenSubKey(keyName, false))
            {
                if (key != null)
                {
                    value = key.GetValue(valueName);
                }
            }
            return value;
        }
    }
}
