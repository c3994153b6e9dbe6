using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.DataAccess.Discovery;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.ComponentFramework.Data;

namespace PRINOZO.Common.DataAccess
{
    /// <summary>
    /// Holds the data providers and connection providers of one data access bundle. Their
    /// dependencies on each other, and on the data access logger, are resolved when the container
    /// is built.
    /// </summary>
    public class RepositoryContainer : IEnumerable<object>, IComponentAvailability
    {
        private static RepositoryContainer _default;

        private readonly IReadOnlyList<object> _repositories;

        public RepositoryContainer(IEnumerable<object> repositories, ICategorizedLogger logger)
        {
            _repositories = repositories.ToList();
            DependencyResolver.Resolve(_repositories, logger == null ? new object[0] : new object[] { logger }, logger: logger);
        }

        /// <summary>
        /// The data access bundle of the program's common data, built on first use.
        /// </summary>
        public static RepositoryContainer Default => ThreadSafe.LazyInit(ref _default,
            () => new DefaultSQLiteReflectionDiscovery(TeldeLiaDataPath.CommonInstance).CreateDataAccessBundle(null));

        /// <summary>
        /// The repositories of the bundle, as the private objects of a device's command set.
        /// </summary>
        public object[] ToArray() => _repositories.ToArray();

        /// <summary>
        /// The repositories of the bundle, as the components the virtual hearing aid resolves its features against.
        /// </summary>
        public IEnumerator<object> GetEnumerator() => _repositories.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Returns the repository that implements T, or null when the bundle holds none.
        /// </summary>
        public T GetRepository<T>() where T : class
        {
            return _repositories.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Returns the repository that implements T; a bundle that holds none is an error.
        /// </summary>
        public T GetRepositoryOrThrowIfMissing<T>() where T : class
        {
            return GetRepository<T>() ?? throw new InvalidOperationException($"The {nameof(RepositoryContainer)} provided does not contain an {typeof(T).Name} instance.");
        }

        /// <summary>
        /// Whether the bundle holds a repository that implements T; a bundle hides none.
        /// </summary>
        public bool Contains<T>(bool includeHidden = false) where T : class => GetRepository<T>() != null;

        public bool Contains(Type componentType, bool includeHidden = false) => _repositories.Any(componentType.IsInstanceOfType);
    }
}
