/*
 * Static entry points used to ask about install prerequisites, handing each question to
 * AllProgramInstallRequirements, OperatingSystem or OfficeSystem. Met combines every check into
 * one answer.
 */
using System;
using ProFit.Setup.InstallProcess;
using ProFit.Setup.ViewModel;

namespace ProFit.Setup.ViewModel
{
    public static class ProgramInstallRequirements
    {
        internal static bool Met()
        {
            // A forced run skips every check, including the administrator check.
            if (ProgramArgumentMode.Instance.IsForced)
            {
                return true;
            }

            var allRequirements = new AllProgramInstallRequirements();

            // The && chain stops at the first failing check. OperatingSystemRequirement, which
            // stores the service-pack number as a side effect, runs only if the office-system,
            // Noah4 and PatientBase checks pass.
            return
                allRequirements.OfficeSystemRequirement() &&
                allRequirements.Noah4VersionRequirement() &&
                allRequirements.PatientBaseVersionRequirement() &&
                allRequirements.OperatingSystemRequirement() &&
                allRequirements.VersionRequirement() &&
                ProgramArgumentMode.Instance.IsAdmin;
        }
        internal static bool OSWarningNeeded()
        {
            var os = new OperatingSystem();

            return os.WarningValid();
        }

        internal static bool IsWindows11OrLater()
        {
            return OperatingSystem.IsWindows11();
        }

        internal static bool IsNoah4Installed()
        {
            return OfficeSystem.IsNoah4Installed;
        }

        internal static string GetInstalledNoahVersion()
        {
            // When only PatientBase meets the office-system requirement, this can still return a
            // null or empty Noah4 version.
            if (OfficeSystem.IsOfficeSystemInstalled)
            {
                return OfficeSystem.Noah4InstalledVersion;
            }
            return string.Empty;
        }
    }
}
