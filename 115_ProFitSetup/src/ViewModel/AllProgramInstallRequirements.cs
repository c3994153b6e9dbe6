/*
 * Wraps each install precondition as a parameterless bool method, so each one can be checked or
 * shown alone. Each returns true when its check passes, reading the OfficeSystem registry
 * snapshot, a new OperatingSystem check, or version values held by ProgramArgumentMode.
 */
using ProFit.Setup.InstallProcess;

namespace ProFit.Setup.ViewModel
{
    internal class AllProgramInstallRequirements
    {
        internal bool OfficeSystemRequirement()
        {
            return OfficeSystem.IsOfficeSystemInstalled;
        }

        internal bool Noah4VersionRequirement()
        {
            if (OfficeSystem.Noah4NeedsUpdate())
                return false;

            return true;
        }

        internal bool PatientBaseVersionRequirement()
        {
            if (OfficeSystem.PatientBaseNeedsUpdate())
                return false;

            return true;
        }

        internal bool OperatingSystemRequirement()
        {
            var os = new OperatingSystem();

            return os.Valid();
        }

        internal bool VersionRequirement()
        {
            // With no previous version the check passes; otherwise only a downgrade fails, and an
            // equal version passes.
            return ProgramArgumentMode.Instance.PreviousVersion == null ||
                   ProgramArgumentMode.Instance.CurrentVersion >= ProgramArgumentMode.Instance.PreviousVersion;
        }
    }
}
