using System.Collections.Generic;
using System.Reflection;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// Finds the concrete types of a kind in an assembly, creates them and resolves their
    /// dependencies from a container.
    /// </summary>
    public interface IObjectDiscoveryMechanism
    {
        IReadOnlyCollection<TTypeToDiscover> DiscoverAndCreateObjects<TTypeToDiscover>(
            IComponentContainer componentsThatFulfillDependencies, ICategorizedLogger logger);

        IReadOnlyCollection<TTypeToDiscover> DiscoverAndCreateObjects<TTypeToDiscover>(
            Assembly assemblyToSearch, IComponentContainer componentsThatFulfillDependencies, ICategorizedLogger logger);
    }
}
