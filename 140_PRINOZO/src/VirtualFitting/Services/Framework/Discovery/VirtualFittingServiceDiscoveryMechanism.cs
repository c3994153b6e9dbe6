/*
 * Ties component discovery to virtual fitting service factories. The class wraps any mechanism for
 * those factory and context types and forwards every call to it. Its two static methods build the
 * manual or the reflection-based mechanism, which a caller passes into the constructor or uses on
 * its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.VirtualFitting.Services.Framework.Discovery
{
    /// <summary>
    /// Implementation of <see cref="ComponentDiscoveryMechanism{TFactory,TContext}"/> for <see cref="VirtualFittingServiceFactory"/>:
    /// every member delegates to the wrapped mechanism.
    /// </summary>
    public class VirtualFittingServiceDiscoveryMechanism : ComponentDiscoveryMechanism<VirtualFittingServiceFactory, VirtualFittingServiceFactoryContext>
    {
        /// <summary>
        /// Every override forwards to this mechanism with its arguments unchanged, so the wrapper
        /// adds no behavior of its own.
        /// </summary>
        private readonly ComponentDiscoveryMechanism<VirtualFittingServiceFactory, VirtualFittingServiceFactoryContext> _mechanism;

        public VirtualFittingServiceDiscoveryMechanism(ComponentDiscoveryMechanism<VirtualFittingServiceFactory, VirtualFittingServiceFactoryContext> mechanism)
        {
            _mechanism = mechanism;
        }

        /// <summary>
        /// A mechanism that knows only the given service factories.
        /// </summary>
        public static ComponentDiscoveryMechanism<VirtualFittingServiceFactory, VirtualFittingServiceFactoryContext> Manual(
            IEnumerable<VirtualFittingServiceFactory> availableServiceFactories,
            IEnumerable<Type> serializationKnownTypes = null)
        {
            // Returns the general manual mechanism, not a wrapper of this class; the factories are
            // copied to a list there, so a null sequence throws ArgumentNullException.
            return new ManualComponentDiscoveryMechanism<VirtualFittingServiceFactory, VirtualFittingServiceFactoryContext>(availableServiceFactories, serializationKnownTypes);
        }

        /// <summary>
        /// A mechanism that finds the service factories by reflection over the assemblies matching the search pattern.
        /// </summary>
        public static ComponentDiscoveryMechanism<VirtualFittingServiceFactory, VirtualFittingServiceFactoryContext> Reflection(
            string assemblyDirectory = null,
            string searchPattern = "*.VirtualFitting.*Services*.dll",
            SearchOption searchDepth = SearchOption.AllDirectories,
            Predicate<Type> serviceFactoryDiscoveryFilteringPredicate = null)
        {
            // The leading false and the other arguments go straight to
            // ReflectionComponentDiscoveryMechanism, including the filtering predicate when one is
            // given.
            return new ReflectionComponentDiscoveryMechanism<VirtualFittingServiceFactory, VirtualFittingServiceFactoryContext>(
                false,
                assemblyDirectory,
                searchPattern,
                searchDepth,
                serviceFactoryDiscoveryFilteringPredicate);
        }

        public override IEnumerable<VirtualFittingServiceFactory> AvailableComponents(Action<Type, Exception> onLoadError = null)
        {
            // onLoadError is passed on, so load failures are reported by the wrapped mechanism.
            return _mechanism.AvailableComponents(onLoadError);
        }

        public override IEnumerable<Type> SerializationKnownTypes()
        {
            return _mechanism.SerializationKnownTypes();
        }

        public override IEnumerable<VirtualFittingServiceFactory> SupportedComponentFactories(VirtualFittingServiceFactoryContext contextDefinition, Action<Type, Exception> onLoadError = null)
        {
            // The wrapped mechanism decides which factories count as supported for the context.
            return _mechanism.SupportedComponentFactories(contextDefinition, onLoadError);
        }

        public override IEnumerable<VirtualFittingServiceFactory> UnsupportedComponentFactories(VirtualFittingServiceFactoryContext contextDefinition, Action<Type, Exception> onLoadError = null)
        {
            return _mechanism.UnsupportedComponentFactories(contextDefinition, onLoadError);
        }
    }
}
