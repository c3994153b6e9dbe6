/*
 * Contract for per-machine data: saved programmers, a read-only first-launch flag and a window
 * placement.
 */
using System.Collections.Generic;

namespace ProFit.Framework.Configuration
{
    public interface IMachineConfigurationData
    {
        List<ISavedProgrammer> SavedProgrammers { get; set; }

        bool FirstLaunchOfApplication { get; }

        string WindowPlacement { get; set; }
    }
}
