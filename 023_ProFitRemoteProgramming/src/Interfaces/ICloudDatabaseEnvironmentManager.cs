/*
 * Lists the cloud database environments and exposes the selected one for reading and setting,
 * along with its full name. It also says whether users may configure the choice and signals when
 * the selection changes.
 */
using System.Collections.Generic;
using ProFit.RemoteProgramming.Data.Enums;

namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICloudDatabaseEnvironmentManager
    {
        IReadOnlyList<DatabaseEnvironment> AvailableCloudDatabaseEnvironments { get; }

        DatabaseEnvironment SelectedCloudDatabaseEnvironment { get; set; }

        string SelectedCloudDatabaseEnvironmentFullName { get; }

        bool IsCloudDatabaseEnvironmentUserConfigurable { get; }

        event EventHandler SelectedCloudDatabaseEnvironmentChanged;
    }
}
