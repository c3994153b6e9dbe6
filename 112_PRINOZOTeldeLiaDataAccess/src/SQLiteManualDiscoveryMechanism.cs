using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.DataAccess
{
    /// <summary>
    /// Builds a data access bundle from the repository providers it is given, where
    /// DefaultSQLiteReflectionDiscovery finds them by reflection: each provider that supports the
    /// context contributes its component, and a component whose dependencies the rest of the
    /// bundle does not fulfil is left out.
    /// </summary>
    public class SQLiteManualDiscoveryMechanism
    {
        private readonly ICommonDataPath _commonDataPath;
        private readonly IReadOnlyCollection<RepositoryProvider> _possibleProviders;

        public SQLiteManualDiscoveryMechanism(ICommonDataPath commonDataPath, IEnumerable<RepositoryProvider> possibleProviders)
        {
            _commonDataPath = commonDataPath;
            _possibleProviders = possibleProviders.ToList();
        }

        public RepositoryContainer CreateDataAccessBundle(RepositoryBindingContext context)
        {
            context = context ?? new RepositoryBindingContext(_commonDataPath);
            var logger = Logger.Common().BindCategory(typeof(RepositoryBindingContext));
            var fixedComponents = new List<object> { context.CommonDataPath, ApplicationCache.Common, logger };
            var components = _possibleProviders.Where(provider => provider.IsComponentSupportedFor(context))
                .Select(provider => provider.CreateComponent(context))
                .ToList();

            // Leaving one component out can strand another, so this repeats until nothing more drops out.
            while (components.RemoveAll(component =>
                       !DependencyResolver.CanFulfillDependencies<NeedsDependencyAttribute>(component.GetType(), fixedComponents.Concat(components).ToList())) > 0)
            {
            }

            return new RepositoryContainer(new object[] { context.CommonDataPath, ApplicationCache.Common }.Concat(components), logger);
        }
    }
}
