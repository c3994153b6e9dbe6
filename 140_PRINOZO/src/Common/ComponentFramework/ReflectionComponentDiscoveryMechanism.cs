using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// Discovers factories by reflection: every concrete TFactory with a constructor needing no
    /// arguments, in the assemblies whose files match the name pattern below the directory, and
    /// in the assembly that declares TFactory (where the parts built into one assembly keep their
    /// factories). The factories are created once, on first use.
    /// </summary>
    public class ReflectionComponentDiscoveryMechanism<TFactory, TContext> : ComponentDiscoveryMechanism<TFactory, TContext>
        where TFactory : ComponentFactory<TContext>
    {
        private readonly bool _useAssemblyLoadForDiscovery;
        private readonly string _assemblyDirectory;
        private readonly string _name;
        private readonly SearchOption _searchDepth;
        private readonly Predicate<Type> _filteringPredicate;
        private readonly object _lock = new object();
        private IReadOnlyList<TFactory> _factories;

        /// <param name="useAssemblyLoadForDiscovery">Loads each file through its assembly name
        /// (Assembly.Load) instead of its path (Assembly.LoadFrom).</param>
        /// <param name="assemblyDirectory">Where to look; null means the application's directory.</param>
        /// <param name="name">The file name pattern of the assemblies to search.</param>
        /// <param name="searchDepth">Whether subdirectories are searched.</param>
        /// <param name="filteringPredicate">Only types it accepts are created; null accepts all.</param>
        public ReflectionComponentDiscoveryMechanism(bool useAssemblyLoadForDiscovery = false,
                                                     string assemblyDirectory = null,
                                                     string name = "*.dll",
                                                     SearchOption searchDepth = SearchOption.TopDirectoryOnly,
                                                     Predicate<Type> filteringPredicate = null)
        {
            _useAssemblyLoadForDiscovery = useAssemblyLoadForDiscovery;
            _assemblyDirectory = assemblyDirectory ?? AppContext.BaseDirectory;
            _name = name;
            _searchDepth = searchDepth;
            _filteringPredicate = filteringPredicate;
        }

        public override IEnumerable<TFactory> AvailableComponents(Action<Type, Exception> onLoadError = null)
        {
            lock (_lock)
            {
                return _factories ??= Discover(onLoadError ?? DefaultOnLoadErrorBehavior);
            }
        }

        public override IEnumerable<Type> SerializationKnownTypes()
        {
            return AvailableComponents().Select(factory => factory.ComponentType).Distinct();
        }

        private IReadOnlyList<TFactory> Discover(Action<Type, Exception> onLoadError)
        {
            var factories = new List<TFactory>();
            foreach (var assembly in FindAssemblies(onLoadError))
            {
                try
                {
                    // Only the accepted types are created; a type that fails to construct is
                    // reported and skipped.
                    factories.AddRange(assembly.GetInstancesUsingConstructorsWithNoRequiredParameters<TFactory>(onLoadError)
                                               .Where(factory => _filteringPredicate == null || _filteringPredicate(factory.GetType())));
                }
                catch (ReflectionTypeLoadException e)
                {
                    onLoadError(null, e);
                }
            }

            return factories;
        }

        private IEnumerable<Assembly> FindAssemblies(Action<Type, Exception> onLoadError)
        {
            var assemblies = new List<Assembly> { typeof(TFactory).Assembly };
            if (!Directory.Exists(_assemblyDirectory))
            {
                return assemblies;
            }

            foreach (var file in Directory.EnumerateFiles(_assemblyDirectory, _name, _searchDepth))
            {
                try
                {
                    var assembly = _useAssemblyLoadForDiscovery
                        ? Assembly.Load(AssemblyName.GetAssemblyName(file))
                        : Assembly.LoadFrom(file);
                    if (!assemblies.Contains(assembly))
                    {
                        assemblies.Add(assembly);
                    }
                }
                catch (Exception e) when (e is BadImageFormatException || e is FileLoadException || e is FileNotFoundException)
                {
                    // Native or broken files matching the pattern are reported and skipped.
                    onLoadError(null, e);
                }
            }

            return assemblies;
        }
    }
}
