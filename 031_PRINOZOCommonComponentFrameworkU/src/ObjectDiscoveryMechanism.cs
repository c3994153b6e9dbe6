using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// A default class for implementing <see cref="IObjectDiscoveryMechanism"/> that discovers and creates
    /// objects by their types in the given assembly.
    /// </summary>
    public class ObjectDiscoveryMechanism : IObjectDiscoveryMechanism
    {
        /// <summary>
        /// The shared instance uses AssemblyService.Common. Use the constructor to inject a
        /// different assembly service.
        /// </summary>
        private static ObjectDiscoveryMechanism _common;

        /// <summary>
        /// Gets an instance of <see cref="ObjectDiscoveryMechanism"/> that is intended to be
        /// shared throughout the application.
        /// </summary>
        public static IObjectDiscoveryMechanism Common => ThreadSafe.LazyInit(
            ref _common,
            () => new ObjectDiscoveryMechanism(
                AssemblyService
                    .Common));

        private readonly IAssemblyService _assemblyService;

        /// <summary>
        /// Constructs an instance of <see cref="ObjectDiscoveryMechanism"/>.
        /// </summary>
        /// <param name="assemblyService">The assembly service</param>
        public ObjectDiscoveryMechanism(IAssemblyService assemblyService)
        {
            _assemblyService = assemblyService;
        }

        /// <summary>
        /// Discovers and creates objects of type TTypeToDiscover from the assembly that is assigned the
        /// TTypeToDiscover type.
        /// </summary>
        /// <typeparam name="TTypeToDiscover">The type that is assigned to the assembly from which to discover and instantiate objects.</typeparam>
        /// <returns>A set of discovered and instantiated objects.</returns>
        public IReadOnlyCollection<TTypeToDiscover> DiscoverAndCreateObjects<TTypeToDiscover>(
            IComponentContainer componentsThatFulfillDependencies, ICategorizedLogger logger)
        {
            // Searches only the assembly that declares TTypeToDiscover, not the assemblies that
            // reference it.
            return this.DiscoverAndCreateObjects<TTypeToDiscover>(
                _assemblyService.GetAssembly(typeof(TTypeToDiscover)),
                componentsThatFulfillDependencies,
                logger);
        }

        /// <summary>
        /// Discovers and creates objects of type TTypeToDiscover from the provided assembly.
        /// </summary>
        /// <typeparam name="TTypeToDiscover">The type that represents the objects in the assembly to discover and instantiate.</typeparam>
        /// <param name="assemblyToSearch">The assembly to search for objects in.</param>
        /// <returns>A set of discovered and instantiated objects.</returns>
        public IReadOnlyCollection<TTypeToDiscover> DiscoverAndCreateObjects<TTypeToDiscover>(
            Assembly assemblyToSearch,
            IComponentContainer componentsThatFulfillDependencies,
            ICategorizedLogger logger)
        {
            // Covers concrete classes and structs assignable to the type, including subclasses and
            // implementers. Abstract types and interfaces are excluded.
            IReadOnlyCollection<Type> types = DiscoverConstructibleTypes(typeof(TTypeToDiscover), assemblyToSearch);

            // Types whose dependencies the container cannot satisfy are silently skipped and never
            // logged.
            var filteredTypes = types.Where(componentsThatFulfillDependencies.CanFulfillDependencies)
                                     .ToList(types.Count);

            var objects = new List<object>(filteredTypes.Count);
            foreach (Type type in filteredTypes)
            {
                // Types without a public parameterless constructor are warned about and skipped. A
                // constructor that throws propagates as TargetInvocationException.
                if (type.GetConstructor(Type.EmptyTypes) == null)
                {
                    logger.Warn(FormattableString.Invariant($"{type} has no empty constructor, which is a requirement for creation by {nameof(ObjectDiscoveryMechanism)}."));
                    continue;
                }

                objects.Add(Activator.CreateInstance(type));
            }

            // Dependencies are injected only after every object has been created, so each object
            // sees the container's components, not its sibling objects.
            DependencyResolver.Resolve(objects, componentsThatFulfillDependencies.GetComponentsOfType<object>());

            return objects.Cast<TTypeToDiscover>()
                          .ToList(objects.Count);
        }

        private static IReadOnlyCollection<Type> DiscoverConstructibleTypes(Type typeToDiscover, Assembly assemblyToSearch)
        {
            // GetTypes throws ReflectionTypeLoadException if any type in the assembly fails to
            // load.
            return assemblyToSearch.GetTypes()
                                   .Where(
                                       type => typeToDiscover.IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
                                   .ToList();
        }
    }
}
