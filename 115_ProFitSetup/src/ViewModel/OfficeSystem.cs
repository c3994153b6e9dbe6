using System;
using System.Linq;
using Microsoft.Win32;
using ProFit.Setup.Model;
using log4net;

namespace ProFit.Setup.ViewModel
{
    internal static class OfficeSystem
    {
        public static readonly Version MinPatientBaseVersion;

        static OfficeSystem()
        {
            // This is the lowest accepted PatientBase database version; RequirementsList also
            // shows it in the not-met text.
            MinPatientBaseVersion = new Version(28, 1, 10016, 00);

            var log = LogManager.GetLogger(typeof(OfficeSystem));

            // The Registry32 view is opened explicitly, so the lookup reaches the same 32-bit key
            // whether the process runs as 32-bit or 64-bit.
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var oKey = hklm?.OpenSubKey(@"SOFTWARE\HIMSA\Installationinfo\Noah\v4"))
            {
                // A missing key or value leaves the version null, and the checks below treat null
                // the same as empty.
                Noah4InstalledVersion = oKey?.GetValue("Version")?.ToString();

                if (!string.IsNullOrEmpty(Noah4InstalledVersion))
                {
                    log.Info("Noah4 version = " + Noah4InstalledVersion);
                    IsNoah4Installed = true;
                }
                else
                {
                    log.Info("Noah4 not installed");
                    IsNoah4Installed = false;
                }
            }

            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var oKey = hklm?.OpenSubKey(@"SOFTWARE\Zenrovio\PatientBase"))
            {
                // PatientBase counts as installed only if its uninstall value is non-empty. The
                // version is read separately and stays null when the key exists without a
                // VersionDB value.
                if (oKey is not null)
                {
                    var test = oKey?.GetValue("UninstallKey.DB")?.ToString();
                    IsPatientBaseInstalled = !string.IsNullOrEmpty(test);

                    if (oKey.GetValueNames().Contains("VersionDB"))
                    {
                        var version = oKey.GetValue("VersionDB")?.ToString() ?? string.Empty;

                        if (!string.IsNullOrEmpty(version))
                        {
                            log.Info("PatientBase version = " + version);
                        }

                        PatientBaseInstalledVersion = version;
                    }
                }
                else
                {
                    IsPatientBaseInstalled = false;
                    PatientBaseInstalledVersion = string.Empty;
                }
            }

            // Manufacturer data decides whether PatientBase can stand in for Noah4 as the office
            // system.
            var manufacturersData = new ManufacturersData();
            IsPatientBaseSupportedByManufacturers = manufacturersData.DoAnyManufacturersHavePatientBaseSupport;


            // By default Noah4 alone meets the requirement. For example, with Noah4 absent and
            // PatientBase installed, the requirement passes only when a manufacturer supports
            // PatientBase.
            IsOfficeSystemInstalled = IsNoah4Installed;

            if (IsPatientBaseSupportedByManufacturers)
            {
                // if patientbase supported, at least one must be installed for system requirement to be met
                IsOfficeSystemInstalled = IsNoah4Installed || IsPatientBaseInstalled;
            }
        }

        internal static bool IsOfficeSystemInstalled { get; }

        internal static bool Noah4NeedsUpdate()
        {
            // If Noah4 is absent, it is never reported as needing an update; the office-system
            // check handles that case.
            return IsNoah4Installed && !IsNoah4InstalledVersionSupported();
        }

        internal static bool IsNoah4Installed { get; }

        public static String Noah4InstalledVersion { get; }

        private static bool IsNoah4InstalledVersionSupported()
        {
            // A parse failure is swallowed and counts as unsupported. For example, "4.10" passes,
            // because Version compares each component as a number and 10 > 9, while "4.8.2" or a
            // malformed string fails.
            if (!string.IsNullOrEmpty(Noah4InstalledVersion))
            {
                try
                {
                    var noah4Version = new Version(Noah4InstalledVersion);
                    if (noah4Version < new Version(4, 9, 0, 0))
                    {
                        return false;
                    }
                    return true;
                }
                catch (Exception) { }
            }
            return false;
        }

        internal static bool IsPatientBaseInstalled { get; }

        internal static bool IsPatientBaseSupportedByManufacturers { get; }
        /// <summary>
        /// Returns true only when manufacturers support PatientBase, it is installed, and its
        /// version is missing, unparsable or below the minimum.
        /// </summary>
        internal static bool PatientBaseNeedsUpdate()
        {
            if (!IsPatientBaseSupportedByManufacturers)
            {
                return false;
            }

            if (!IsPatientBaseInstalled)
            {
                return false;
            }

            return !IsPatientBaseInstalledVersionSupported();
        }

        public static String PatientBaseInstalledVersion { get; }

        private static bool IsPatientBaseInstalledVersionSupported()
        {
            var PatientBaseVersion = PatientBaseInstalledVersion;
            // Unspecified components compare as lower. "28.1.10016" parses with Revision -1, so it
            // is less than 28.1.10016.0 and fails.
            return !string.IsNullOrEmpty(PatientBaseVersion) && Version.TryParse(PatientBaseVersion, out var version) && version >= MinPatientBaseVersion;
        }
    }
}
