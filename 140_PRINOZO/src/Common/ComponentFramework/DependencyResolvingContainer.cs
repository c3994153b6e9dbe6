/*
 * Both public constructors end in the private one, which copies the inputs and stores the
 * resolution settings; the fuller public one then resolves the components once. A later
 * BuildDependentCollection resolves only its new components, against this container's components,
 * its additional ones and the given private ones. It then builds the combined container through
 * the private constructor, so nothing is resolved twice. The availability predicate, fixed at
 * construction and handed on to dependent containers, filters every lookup except enumeration and
 * the hidden-inclusive Contains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// Holds a set of components and resolves their dependencies on construction, against each
    /// other and the additional components. Components that fail the availability predicate only
    /// fulfil dependencies; components marked <see cref="HiddenCommandAttribute"/> can be fetched
    /// but are left out of the names and of the support checks unless hidden ones are asked for.
    /// Enumerating the container gives all its components, hidden ones included.
    /// </summary>
    public class DependencyResolvingContainer : IComponentAvailability, IEnumerable<object>
    {
        private readonly IReadOnlyList<object> _components;
        private readonly IReadOnlyList<object> _additionalComponents;
        private readonly ConcurrentFallbackDependencyLookup _fallbackDependencyLookup;
        private readonly ConcurrentAmbiguousDependencyResolverFunc _ambiguousDependencyResolver;
        private readonly Func<object, bool> _availabilityPredicate;

        /// <summary>
        /// Resolution runs after the private constructor has copied both inputs, so the resolver
        /// works on the same lists the container keeps.
        /// </summary>
        public DependencyResolvingContainer(IEnumerable<object> components,
                                            IEnumerable<object> additionalComponentsThatFulfillDependencies = null,
                                            ConcurrentFallbackDependencyLookup fallbackDependencyLookup = null,
                                            ConcurrentAmbiguousDependencyResolverFunc ambiguousDependencyResolver = null,
                                            Func<object, bool> availabilityPredicate = null,
                                            ICategorizedLogger logger = null)
            : this(components, additionalComponentsThatFulfillDependencies, fallbackDependencyLookup, ambiguousDependencyResolver, availabilityPredicate)
        {
            DependencyResolver.Resolve(_components, _additionalComponents, fallbackDependencyLookup, ambiguousDependencyResolver, logger);
        }

        /// <summary>
        /// Passes null for the fallback lookup and the ambiguity resolver, but goes through the
        /// constructor above, so resolution still runs.
        /// </summary>
        public DependencyResolvingContainer(IEnumerable<object> components,
                                            IEnumerable<object> additionalComponentsThatFulfillDependencies,
                                            ICategorizedLogger categorizedLogger,
                                            Func<object, bool> availabilityPredicate = null)
            : this(components, additionalComponentsThatFulfillDependencies, null, null, availabilityPredicate, categorizedLogger)
        {
        }

        /// <summary>
        /// Does no resolution itself; BuildDependentCollection relies on this because its new
        /// components are already resolved when it calls here.
        /// </summary>
        private DependencyResolvingContainer(IEnumerable<object> components,
                                             IEnumerable<object> additionalComponents,
                                             ConcurrentFallbackDependencyLookup fallbackDependencyLookup,
                                             ConcurrentAmbiguousDependencyResolverFunc ambiguousDependencyResolver,
                                             Func<object, bool> availabilityPredicate)
        {
            if (components == null)
            {
                throw new ArgumentNullException(nameof(components));
            }

            // Copying enumerates a lazy sequence once, and later changes to the caller's
            // collection do not reach the container.
            _components = components.ToList();
            _additionalComponents = (additionalComponents ?? Enumerable.Empty<object>()).ToList();
            _fallbackDependencyLookup = fallbackDependencyLookup;
            _ambiguousDependencyResolver = ambiguousDependencyResolver;
            // Without a predicate every component counts as available.
            _availabilityPredicate = availabilityPredicate ?? (component => true);
        }

        /// <summary>
        /// The single available component of type T; null when there is none, and an
        /// <see cref="AmbiguousComponentException{T}"/> when distinct instances compete.
        /// </summary>
        public T GetComponent<T>() where T : class
        {
            // Distinct by reference means one instance listed twice is still a single candidate;
            // two different instances that are both T make the call throw. Unavailable components
            // are never candidates.
            T[] candidates = GetAvailableComponents().OfType<T>().Distinct<T>(ReferenceEqualityComparer.Instance).ToArray();
            if (candidates.Length > 1)
            {
                throw new AmbiguousComponentException<T>(candidates.Select(c => c.GetType()).ToList());
            }

            return candidates.FirstOrDefault();
        }

        public IEnumerable<object> GetAvailableComponents()
        {
            return _components.Where(_availabilityPredicate);
        }

        public IEnumerable<string> GetAvailableComponentNames()
        {
            return GetAvailableComponents().Where(component => !IsHidden(component)).Select(component => component.GetType().FullName);
        }

        public bool Contains<T>(bool includeHidden = false) where T : class
        {
            return Contains(typeof(T), includeHidden);
        }

        public bool Contains(Type componentType, bool includeHidden = false)
        {
            // With includeHidden the unfiltered list is used, so the availability predicate is
            // skipped as well as the hidden check.
            var components = includeHidden ? _components : GetAvailableComponents().Where(component => !IsHidden(component));
            return components.Any(component => componentType.IsCompatibleComponentType(component.GetType()));
        }

        private static bool IsHidden(object component)
        {
            var type = component.GetType();
            // The class attribute counts when inherited from a base class. For interfaces only an
            // attribute placed directly on one counts, but every interface the type implements is
            // checked.
            return type.IsDefined(typeof(HiddenCommandAttribute), true)
                   || type.GetInterfaces().Any(i => i.IsDefined(typeof(HiddenCommandAttribute), false));
        }

        public bool CanFulfillDependencies(Type typeNeedingDependencies)
        {
            // Available or not, all components and the additional ones are offered as candidates.
            return DependencyResolver.CanFulfillDependencies<NeedsDependencyAttribute>(typeNeedingDependencies, _components.Concat(_additionalComponents).ToList());
        }

        /// <summary>
        /// A new container holding these components and the given ones; only the given ones are
        /// resolved, against everything here and the private components, which stay hidden
        /// dependencies of the new container.
        /// </summary>
        public DependencyResolvingContainer BuildDependentCollection(object[] components, object[] privateComponents, ICategorizedLogger logger)
        {
            // Private components go into the additional list, so the new container uses them for
            // dependencies but never returns them from GetComponent or enumeration.
            var additionalComponents = _additionalComponents.Concat(privateComponents ?? Array.Empty<object>()).ToList();
            // Must come before the new container is built: that constructor does not resolve, so
            // this call is the only one that sets the new components' dependencies.
            DependencyResolver.Resolve(components, _components.Concat(additionalComponents), _fallbackDependencyLookup, _ambiguousDependencyResolver, logger);
            return new DependencyResolvingContainer(_components.Concat(components), additionalComponents, _fallbackDependencyLookup, _ambiguousDependencyResolver, _availabilityPredicate);
        }

        public IEnumerator<object> GetEnumerator()
        {
            // Enumeration ignores the availability predicate and the hidden marking and yields
            // every component in construction order.
            return _components.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
