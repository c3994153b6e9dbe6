/*
 * Collects facts about the host machine for reporting. It reads CPU speeds and installed runtime
 * versions from the Windows registry, screen size and count from WPF and Windows Forms, and
 * version strings from files' version resources. Several lookups follow a chain: a registry key
 * gives a CLSID, that CLSID's server key gives a file path, and the file's version resource gives
 * the version. Most lookups catch exceptions and return an empty string, "unknown" or null instead
 * of failing, though the two lookups that read only from the registry have no such guard.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using System.IO;

namespace ProFit.Application.Main
{
    public class HardwareConfiguration
    {
        /// <summary>
        /// The static property is set once when the type is initialized, and the private
        /// constructor stops any other instance from being made.
        /// </summary>
        public static HardwareConfiguration Instance { get; } = new();

        /// <summary>
        /// For singleton purposes.
        /// </summary>
        private HardwareConfiguration()
        {
        }

        /// <summary>
        /// Gets the CPU speeds.
        /// </summary>
        /// <returns>Comma separated  list of cpu speeds for each CPU in MHz.</returns>
        public string GetCPUSpeeds()
        {
            StringBuilder cpuSpeeds = new StringBuilder();

            try
            {
                // The flag puts a separator before every speed except the first. For example, two
                // cores at 2400 and 2600 give "2400, 2600".
                bool first = true;
                using (RegistryKey root = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor", false))
                {
                    foreach (string subkeyName in root.GetSubKeyNames())
                    {
                        using (RegistryKey cpu = root.OpenSubKey(subkeyName, false))
                        {
                            // The "~MHz" value is unboxed straight to int. A missing or
                            // non-integer value throws, and the outer catch then ends the loop,
                            // keeping the speeds already appended.
                            int speedInMhz = (int)cpu.GetValue("~MHz");
                            // Invariant culture keeps the number free of locale-specific grouping.
                            cpuSpeeds.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}", first ? "" : ", ", speedInMhz);
                            first = false;
                        }
                    }
                }
            }
            catch
            {
                // Intentionally suppress exceptions when retrieving hardware specs.
            }

            // The result is an empty string when nothing could be read.
            return cpuSpeeds.ToString();
        }

        /// <summary>
        /// Gets the highest .NET version installed on the system.
        /// </summary>
        public string GetHighestDotNetVersion()
        {
            // A parameterless Version is 0.0, so any parsed version compares higher and replaces
            // it.
            Version highestVersion = new Version();
            // Stays "unknown" when no subkey yields a parseable version.
            string highestVersionString = "unknown";

            try
            {
                // Code from http://msdn.microsoft.com/en-us/library/hh925568.aspx
                using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP", false))
                {
                    if (ndpKey != null)
                    {
                        foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                        {
                            using (RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName, false))
                            {
                                var valueNames = new List<string>(versionKey.GetValueNames());
                                // Subkeys that have a Version value are judged by it alone. Both
                                // paths then continue, so the name-based parse below is skipped
                                // for them.
                                if (valueNames.Contains("Version"))
                                {
                                    try
                                    {
                                        // The Version constructor throws on a malformed string,
                                        // and that subkey is then skipped.
                                        var versionValue = new Version((string)versionKey.GetValue("Version"));
                                        if (versionValue > highestVersion)
                                        {
                                            highestVersion = versionValue;
                                            highestVersionString = highestVersion.ToString();
                                            // The service pack suffix is appended only to the new
                                            // highest version. For example, 3.5.1 with SP set to 1
                                            // gives "3.5.1 SP1".
                                            highestVersionString += GetServicePackLevel(versionKey);
                                        }
                                        continue;
                                    }
                                    catch
                                    {
                                        // Intentionally suppress exceptions to keep iterating.
                                        continue;
                                    }
                                }

                                // V1.1 and lower do not contain Version, but have relevant information in subkeys.
                                try
                                {
                                    // Subkey names drop a leading 'v' before parsing, so "v2.0.1"
                                    // parses as 2.0.1. A name such as "v4" becomes "4", which
                                    // TryParse rejects because Version needs at least major.minor.
                                    if (Version.TryParse(versionKeyName.TrimStart('v'), out Version version))
                                    {
                                        if (version > highestVersion)
                                        {
                                            highestVersion = version;
                                            highestVersionString = highestVersion.ToString();
                                            highestVersionString += GetServicePackLevel(versionKey);
                                        }
                                    }
                                }
                                catch
                                {
                                    // Intentionally suppress exceptions to keep iterating.
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Intentionally suppress exceptions when attempting to retrieve .net version.
            }

            return highestVersionString;
        }

        /// <summary>
        /// Gets the MC version.
        /// </summary>
        /// <returns>MC version.</returns>
        public string GetNoahVersion()
        {
            // The 32-bit registry view is tried first; the 64-bit view is read only when the first
            // gives null.
            return TryGetNoahVersion(RegistryView.Registry32) ?? TryGetNoahVersion(RegistryView.Registry64);
        }

        private string TryGetNoahVersion(RegistryView registryView)
        {
            string version = null;

            // OpenBaseKey opens the classes root in the requested view, so both 32- and 64-bit
            // registrations can be found.
            using (RegistryKey classesRoot = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, registryView))
            {
                try
                {
                    // For MC4 and greater reads noah version.
                    using (RegistryKey key = classesRoot.OpenSubKey(@"NoahVersion.Version\CLSID", false))
                    {
                        // The key's default value, read with an empty name, holds the CLSID. A
                        // missing key or a non-string value both give null.
                        string clsid = key?.GetValue("") as string;
                        if (clsid != null)
                        {
                            using (RegistryKey serverKey = classesRoot.OpenSubKey($@"CLSID\{clsid}\InprocServer32", false))
                            {
                                string codeBase = serverKey?.GetValue("CodeBase") as string;
                                if (codeBase != null)
                                {
                                    // CodeBase is stored as a URI, so LocalPath turns it into a
                                    // file system path before the version is read.
                                    var uri = new Uri(codeBase);
                                    version = GetProductVersion(uri.LocalPath);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Pre MC4 version
                }

                // Pre MC 4 version read, used when no MC4+ version was found.
                if (version == null)
                {
                    // This second lookup runs only when the first found no key, no CLSID, no
                    // CodeBase or no file, or threw.
                    try
                    {
                        using (RegistryKey key = classesRoot.OpenSubKey(@"NoahModuleServer.ModuleServerCtrl\CLSID", false))
                        {
                            string clsid = key?.GetValue("") as string;
                            if (clsid != null)
                            {
                                using (RegistryKey serverKey = classesRoot.OpenSubKey($@"CLSID\{clsid}\InprocServer32", false))
                                {
                                    if (serverKey != null)
                                    {
                                        // Here the InprocServer32 default value is taken as a
                                        // plain file path, not a URI.
                                        string fileName = Convert.ToString(serverKey.GetValue(""), CultureInfo.InvariantCulture);
                                        version = GetProductVersion(fileName);
                                        if (version == "3.0.0.0")
                                        {
                                            // Windows 7, .net 3 SP1.
                                            version = GetFileVersion(fileName);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Null when neither lookup produced a version.
                return version;
            }
        }

        public int GetPrimaryScreenHeight()
        {
            // SystemParameters reports device-independent units as a double, and the cast drops
            // any fraction.
            return (int)SystemParameters.PrimaryScreenHeight;
        }

        public int GetPrimaryScreenWidth()
        {
            return (int)SystemParameters.PrimaryScreenWidth;
        }

        /// <summary>
        /// Gets the pro hear 32 version.
        /// </summary>
        /// <returns>ProHear32 version.</returns>
        public string GetProHear32Version()
        {
            // The CLSID key's default value names the CLSID whose LocalServer32 entry holds the
            // server's command line.
            RegistryKey prohearKey = Registry.ClassesRoot.OpenSubKey(@"prohear.StarDataServer\CLSID");
            if (prohearKey != null)
            {
                string subKeyName = Convert.ToString(prohearKey.GetValue(""), CultureInfo.InvariantCulture);
                string subKeyPath = string.Format(CultureInfo.InvariantCulture, @"CLSID\{0}\LocalServer32", subKeyName);

                prohearKey = Registry.ClassesRoot.OpenSubKey(subKeyPath);
                if (prohearKey != null)
                {
                    string fileName = Convert.ToString(prohearKey.GetValue(""), CultureInfo.InvariantCulture);
                    // Remove any command-line switches
                    int switchIndex = fileName.IndexOf(" /");
                    // The command line is cut at the first " /", so "app.exe /x" becomes "app.exe"
                    // before its version is read.
                    if (switchIndex > -1)
                    {
                        fileName = fileName.Substring(0, switchIndex);
                    }
                    return GetProductVersion(fileName);
                }
            }

            // Null when either registry key is missing.
            return null;
        }

        /// <summary>
        /// Gets the pro hear NET version.
        /// </summary>
        /// <returns>Pro Hear .NET version.</returns>
        public string GetProHearNetVersion()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Zenrovio Laboratories\ProHear.NET", false))
            {
                if (key != null)
                {
                    // Returns the Version value of this key as a string, or null when the value is
                    // absent.
                    return (string)key.GetValue("Version");
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the screen count.
        /// </summary>
        /// <returns>Total screen count.</returns>
        public int GetScreenCount()
        {
            // Counts every monitor Windows Forms reports, not just the primary one.
            return System.Windows.Forms.Screen.AllScreens.Length;
        }

        /// <summary>
        /// Only a missing file is turned into null; other errors pass to the caller.
        /// </summary>
        private string GetFileVersion(string fileName)
        {
            try
            {
                var versionInfo = FileVersionInfo.GetVersionInfo(fileName);
                return versionInfo.FileVersion;
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        private string GetServicePackLevel(RegistryKey dotNetVersionKey)
        {
            // Returns null when SP is absent or 0. Adding null to a string leaves it unchanged, so
            // callers get no suffix in those cases.
            object servicePackValue = dotNetVersionKey.GetValue("SP");
            if (servicePackValue != null)
            {
                int servicePackLevel = (int)servicePackValue;
                if (servicePackLevel > 0)
                {
                    return " SP" + servicePackLevel.ToString(CultureInfo.InvariantCulture);
                }
            }
            return null;
        }

        private string GetProductVersion(string fileName)
        {
            // A path that does not exist gives null instead of an exception from FileVersionInfo.
            if (File.Exists(fileName))
            {
                var versionInfo = FileVersionInfo.GetVersionInfo(fileName);
                return versionInfo.ProductVersion;
            }
            return null;
        }
    }
}
